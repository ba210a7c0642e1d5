using System.Collections.Generic;
using System.IO;
using System.Text;
using Common.Data.Utilities;
using Common.Utilities.Ioc;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;

namespace Common.Data.Security
{
    /// <summary>
    /// The token set as the token-set refresh stores it: the rows of the KVP(ID, Value) table of
    /// XpressLink2\Settings.xdb, both columns uppercase hex (the only characters the refresh
    /// keeps). A row's ID is the hex of a token's name, "{TokenType}.{TokenEnvironment}" (for
    /// example ApigeeKey.PinPadModelUpdateProd), or of "TokenSetVersion" for the set's version; its
    /// Value is the hex of the token's UTF-8 text (the version as decimal digits). The rows are
    /// read once and again on each RefreshAllTokens; the folder and table are created when missing.
    /// </summary>
    internal class TokenVault : ITokenVault
    {
        internal const string TokenSetVersionName = "TokenSetVersion";

        private Dictionary<string, string> _tokens = new Dictionary<string, string>();

        public TokenVault()
        {
            RefreshAllTokens();
        }

        public int GetTokenSetVersion()
        {
            string version;
            int number;
            return _tokens.TryGetValue(TokenSetVersionName, out version) && int.TryParse(version, out number) ? number : 0;
        }

        public SensitiveString GetToken(TokenType tokenType, TokenEnvironment tokenEnvironment)
        {
            string token;
            return _tokens.TryGetValue(tokenType + "." + tokenEnvironment, out token) ? new SensitiveString(token) : null;
        }

        public void RefreshAllTokens()
        {
            var tokens = new Dictionary<string, string>();
            var sql = Container.Get<ISimpleSqlite>();
            var folder = Directory.CreateDirectory(Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2"));
            sql.Open(Path.Combine(folder.FullName, "Settings.xdb"));
            try
            {
                sql.ExecuteWithCatch("create table if not exists KVP(ID varchar(50), Value text)");
                sql.PrepareAndExecute("Select ID, Value from KVP");
                while (sql.Fetch())
                {
                    var name = StringUtilities.GetBytesFromHexString(sql.GetString("ID"));
                    var value = StringUtilities.GetBytesFromHexString(sql.GetString("Value"));
                    if (name != null)
                    {
                        tokens[Encoding.UTF8.GetString(name)] = value == null ? "" : Encoding.UTF8.GetString(value);
                    }
                }
            }
            finally
            {
                sql.Close();
            }
            _tokens = tokens;
        }
    }
}
