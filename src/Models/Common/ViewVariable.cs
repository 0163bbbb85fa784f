using System;

namespace Ralvavik.Belnetix.Models.Common
{
    /// <summary>
    /// A view to show once the app has a page again.
    /// </summary>
    public class ViewVariable
    {
        public Type Type { get; set; }

        public object NavigationParameter { get; set; }
    }
}
