/*
 * Returns the PEM public keys that check package content signatures and package metadata
 * signatures. Both methods choose a token environment the same way. When the RedirectApigee
 * feature is on, a registry value decides: DEV/PQA1, SNDBX/PQA2, QA, PIT/TEST and PROD are
 * recognised, and anything else or a missing value gives PQA1. Otherwise alpha builds get TEST
 * keys and all other builds get production keys. The registry is read on each call, so a changed
 * value applies at the next verification. The value read is ApigeeTokenEnvironment, not the
 * RedirectApigeeUrlEnvironment that PackageApi reads, so keys and endpoint are chosen separately.
 */
using System;
using Common.Data.Security;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Ioc = Common.Utilities.Ioc.Container;
using Common.Utilities.CommonInterfaces;

namespace BravaTo.Utilities
{
    internal class RsaPublicKeyHelper : IRsaPublicKeyHelper
    {
        /// <summary>
        /// Holds every public key returned here; each GetToken result is turned into a string with
        /// ToString.
        /// </summary>
        private readonly ITokenVault _tokenVault;
        private readonly ILogger _logger;
        /// <summary>
        /// 64-bit registry view, read only when the RedirectApigee feature is enabled.
        /// </summary>
        private readonly ISettings _registrySettings;
        private readonly IBuildFlagTracker _buildFlag;

        public RsaPublicKeyHelper()
        {
            _tokenVault = Ioc.Get<ITokenVault>();
            _registrySettings = Ioc.Get<ISettings>("RegistrySettings64");
            _logger = Ioc.Get<ILogger>("LoggerForOEUInstallService");
            _buildFlag = Ioc.Get<IBuildFlagTracker>();
        }

        /// <summary>
        /// Key used by SignatureVerify.VerifyPackageContentSignature to check the package's
        /// content_signature.
        /// </summary>
        public string GetPackageSignaturePublicKey()
        {
            // RedirectApigee debug Flag is set - overwrite apigee content with registry Value 
            if (Mode.IsFeatureEnabled("RedirectApigee"))
            {
                _logger.Log($"Debug Flag Enabled : RedirectApigee", LoggingLevel.Debug);
                // Upper-casing makes "qa" match "QA". A missing value stays null, matches no case
                // and takes the PQA1 default.
                string environmentValue =
                    _registrySettings.Read(
                        @"SOFTWARE\TelriLin\FeatureSet\ApigeeTokenEnvironment")?.ToUpper();
                _logger.Log($"Environment value Read  - ApigeeTokenEnvironment:{environmentValue}", LoggingLevel.Debug);
                // An override value takes effect only while the feature flag is on; with the flag
                // off the build flag alone decides.
                switch (environmentValue)
                {
                    case "DEV":         // Use PQA1 token
                    case "PQA1":    
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerifyPQA1).ToString();
                    case "SNDBX":       // Use PQA2 token
                    case "PQA2":       
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerifyPQA2).ToString();
                    case "QA":          // Use QA token
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerifyQA).ToString();
                    case "PIT":         // Use TEST token
                    case "TEST":        
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerifyTEST).ToString();
                    case "PROD":        // Use PROD token
                        // The production token environment has no suffix, unlike the PQA1, PQA2,
                        // QA and TEST ones.
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerify).ToString();
                    // Unknown text and a missing value both log an error and return the PQA1 key,
                    // so verification goes on against a development key.
                    default:
                        _logger.LogError("Invalid registry key for token environment feature flag. " +
                                         "Defaulting to PQA1.");
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerifyPQA1).ToString();
                }
            }

            // Reached only when RedirectApigee is off.
            if (_buildFlag.IsAlpha)
            {
                return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerifyTEST).ToString();
            }

            return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.PackageSignatureVerify).ToString();
        }

        /// <summary>
        /// Same selection as GetPackageSignaturePublicKey but with the metadata token environments;
        /// when an environment is added, both switches need matching cases.
        /// </summary>
        public string GetMetaDataSignaturePublicKey()
        {
            // RedirectApigee debug Flag is set - overwrite apigee content with registry Value 
            if (Mode.IsFeatureEnabled("RedirectApigee"))
            {
                _logger.Log($"Debug Flag Enabled : RedirectApigee", LoggingLevel.Debug);
                string environmentValue =
                    _registrySettings.Read(
                        @"SOFTWARE\TelriLin\FeatureSet\ApigeeTokenEnvironment")?.ToUpper();
                _logger.Log($"Environment value Read  - ApigeeTokenEnvironment:{environmentValue}", LoggingLevel.Debug);
                // Aliases match the package-key switch above, so one registry value picks the same
                // environment for both keys.
                switch (environmentValue)
                {
                    case "DEV":         // Use PQA1 token
                    case "PQA1":
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerifyPQA1).ToString();
                    case "SNDBX":       // Use PQA2 token
                    case "PQA2":
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerifyPQA2).ToString();
                    case "QA":          // Use QA token
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerifyQA).ToString();
                    case "PIT":         // Use TEST token
                    case "TEST":
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerifyTEST).ToString();
                    case "PROD":        // Use PROD token
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerify).ToString();
                    default:
                        _logger.LogError("Invalid registry key for token environment feature flag. " +
                                         "Defaulting to PQA1.");
                        // As above, a missing or unknown value ends with the PQA1 metadata key.
                        return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerifyPQA1).ToString();
                }
            }

            if (_buildFlag.IsAlpha)
            {
                return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerifyTEST).ToString();
            }

            // Production metadata key, used when neither the override nor the alpha flag applies.
            return _tokenVault.GetToken(Common.Data.Security.TokenType.PublicKey, Common.Data.Security.TokenEnvironment.MetadataSignatureVerify).ToString();
        }
    }
}
