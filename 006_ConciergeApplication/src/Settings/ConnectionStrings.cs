using Newtonsoft.Json.Linq;

namespace ConciergeApplication.Settings
{
    public class ConnectionStrings
    {
        #region Private Members
        /// <summary>
        /// The local SQL Server Express instance with Windows sign-in; App falls back to this
        /// default when the user picks a local connection. Each database manager sets its own
        /// catalog.
        /// </summary>
        private string _globalConnectionString = "Data Source=localhost\\SQLEXPRESS;Integrated Security=True";
        #endregion

        #region Properties
        public string GlobalConnectionString
        {
            get { return _globalConnectionString; }
            set { _globalConnectionString = value; }
        }
        #endregion

        /// <summary>Parses the connection strings from the provided json.</summary>
        public static ConnectionStrings Parse(string json)
        {
            // The local default stays unless the "ConnectionStrings" section holds a JSON string.
            ConnectionStrings settings = new ConnectionStrings();
            JObject jObj = JObject.Parse(json);
            if (jObj != null)
            {
                JToken section = jObj["ConnectionStrings"];
                if (section != null)
                {
                    JToken globalConnectionString = section["GlobalConnectionString"];
                    if (globalConnectionString != null)
                    {
                        if (globalConnectionString.Type == JTokenType.String)
                            settings.GlobalConnectionString = (string)globalConnectionString;
                    }
                }
            }
            return settings;
        }
    }
}
