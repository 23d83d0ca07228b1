using System;
using Serilog;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>Название торговой точки для окон плагина.</summary>
    public static class DepartmentHelper
    {
        /// <summary>Название ресторана iikoFront (у SailPlay названия точки не получить), при ошибке - пустая строка.</summary>
        public static string GetDepartmentName()
        {
            // Errors are logged and swallowed, so callers never see an exception from the host
            // API.
            try
            {
                return PluginContext.Operations.GetHostRestaurant().Name;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return string.Empty;
            }
        }
    }
}
