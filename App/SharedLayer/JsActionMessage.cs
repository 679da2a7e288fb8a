namespace SharedLayer.Json
{
    /// <summary>A message that a web page posts to the app, as JSON.</summary>
    public class JsActionMessage
    {
        public string Message { get; set; }
    }
}
