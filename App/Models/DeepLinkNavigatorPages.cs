using System;
using System.Collections.Generic;

namespace App.Models
{
    public static class DeepLinkNavigatorPages
    {
        // The hosts of appsport:// links that open a page of the app; any other host is a ticket id.
        private static readonly HashSet<string> Routes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "casino", "registration", "login", "video"
        };

        public static bool IsRouteKnow(string host)
        {
            return host != null && Routes.Contains(host);
        }
    }
}
