// Stand-in for SQL Server Management Objects (SMO), which is not served: the path (URN) that names
// an object on the server.
namespace Microsoft.SqlServer.Management.Sdk.Sfc
{
    /// <summary>
    /// Path of an object on the server, e.g.
    /// Server[@Name='x']/Database[@Name='db']/Table[@Name='t' and @Schema='dbo'].
    /// </summary>
    public class Urn
    {
        public Urn(string value)
        {
            Value = value;
        }

        public string Value { get; }

        /// <summary>
        /// The quoted value of an attribute of the last step that names type, or null; quotes
        /// inside a value are doubled.
        /// </summary>
        internal string GetAttribute(string attributeName, string type)
        {
            int step = Value.LastIndexOf("/" + type + "[");
            string rest = step >= 0 ? Value.Substring(step + 1) : Value.StartsWith(type + "[") ? Value : null;
            if (rest == null)
                return null;
            string key = "@" + attributeName + "='";
            int start = rest.IndexOf(key);
            if (start < 0)
                return null;
            start += key.Length;
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            for (int i = start; i < rest.Length; i++)
            {
                if (rest[i] == '\'')
                {
                    if (i + 1 < rest.Length && rest[i + 1] == '\'')
                    {
                        text.Append('\'');
                        i++;
                        continue;
                    }
                    return text.ToString();
                }
                text.Append(rest[i]);
            }
            return null;
        }
    }
}
