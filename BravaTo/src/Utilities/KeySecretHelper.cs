/*
 * Turns an Apigee environment choice into a credential pair read from the token vault. The pair
 * holds the API key as a string and the secret as UTF-8 bytes. Each named environment reads both
 * tokens for its matching pin pad model update token environment. Any other value falls back on
 * the build flag: alpha builds get the Test pair and all other builds get the Prod pair. Both
 * dependencies come from the IoC container when the helper is built, so they must already be
 * registered by then.
 */
using System;
using System.Text;
using Common.Data.Security;
using Ioc = Common.Utilities.Ioc.Container;
using Common.Utilities.CommonInterfaces;

namespace BravaTo.Utilities
{
    internal class KeySecretHelper : IKeySecretHelper
    {
        /// <summary>
        /// Source of every key and secret this helper returns; nothing is cached, so each call
        /// reads the vault again.
        /// </summary>
        private readonly ITokenVault _tokenVault;
        private readonly IBuildFlagTracker _buildFlag;

        public KeySecretHelper()
        {
            _tokenVault = Ioc.Get<ITokenVault>();
            // Consulted only in the default branch, when the requested environment matches none of
            // the listed cases.
            _buildFlag = Ioc.Get<IBuildFlagTracker>();
         }

        // Returns the token depending on the requested Apigee token environment
        public Tuple<string, byte[]> ApigeeEnvironmentSelect(ApigeeEnvironment env)
        {
            // Item1 becomes the X-GP-Api-Key header in PackageApi, and both items feed the app
            // token generator, so key and secret must come from the same token environment.
            switch (env)
            {
                case ApigeeEnvironment.PQA1:
                    // Both tokens are turned into text with ToString, so a null token from the
                    // vault throws here instead of yielding an empty credential.
                    return new Tuple<string, byte[]>(
                        _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdatePQA1).ToString(),
                        Encoding.UTF8.GetBytes(_tokenVault.GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdatePQA1).ToString()));
                
                case ApigeeEnvironment.PQA2:
                    return new Tuple<string, byte[]>(
                        _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdatePQA2).ToString(),
                        Encoding.UTF8.GetBytes(_tokenVault.GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdatePQA2).ToString()));

                case ApigeeEnvironment.QA:  
                    return new Tuple<string, byte[]>(
                        _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdateQA).ToString(),
                        Encoding.UTF8.GetBytes(_tokenVault.GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdateQA).ToString()));
                
                case ApigeeEnvironment.Test:
                    return new Tuple<string, byte[]>(
                        _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdateTest).ToString(),
                        Encoding.UTF8.GetBytes(_tokenVault.GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdateTest).ToString()));
                
                case ApigeeEnvironment.Prod:
                    return new Tuple<string, byte[]>(
                        _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdateProd).ToString(),
                        Encoding.UTF8.GetBytes(_tokenVault.GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdateProd).ToString()));
                
                // Reached by any enum value not listed above, for example a numeric value cast to
                // ApigeeEnvironment that has no named member.
                default: // No valid selection is made. Defaults to build flag selection.
                    // Alpha build sets the environment to TEST
                    if (_buildFlag.IsAlpha)
                    {
                        // Uses the same token environment as the Test case, so an alpha build with
                        // no valid selection signs requests exactly as an explicit Test request
                        // would.
                        return new Tuple<string, byte[]>(
                                _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdateTest).ToString(),
                                Encoding.UTF8.GetBytes(_tokenVault
                                .GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdateTest).ToString()));
                    }
                    
                    // Default for release builds is to PROD
                    return new Tuple<string, byte[]>(
                        _tokenVault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdateProd).ToString(),
                        Encoding.UTF8.GetBytes(_tokenVault
                        .GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdateProd).ToString()));
            }
        }
    }
}
