/*
 * Checks a file's embedded Authenticode signature by delegating to the IWinTrust taken from the
 * container when the helper is constructed.
 */
namespace BravaTo.Utilities
{
    using Common.Utilities.Ioc;

    internal class AuthenticodeHelper : IAuthenticodeHelper
    {
        private readonly IWinTrust _winTrust;

        public AuthenticodeHelper()
        {
            this._winTrust = Container.Get<IWinTrust>();
        }

        public bool CheckFileForAuthenticode(string filename)
        {
            return this._winTrust.VerifyEmbeddedSignature(filename);
        }
    }
}
