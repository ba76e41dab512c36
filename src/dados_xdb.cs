using System.Configuration;

namespace obnefen._1
{
    /// <summary>
    /// Connection string of the product database, from the connectionStrings entry xdb_pub of App.config.
    /// </summary>
    public static class dados_xdb
    {
        public static string xdb_pub = ConfigurationManager.ConnectionStrings["xdb_pub"].ConnectionString;
    }
}
