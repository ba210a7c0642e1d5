/*
 * Checks RSA signatures on package metadata and on package content, and compares the content
 * signature with a separately supplied signature. Both RSA checks read a PEM public key with
 * BouncyCastle, copy its modulus and exponent into an RSACryptoServiceProvider, and verify with
 * SHA-512 and PKCS#1 v1.5 padding by default. Metadata is verified against the UTF-8 of
 * metaData.ToString(), and content against a hash string the caller computes. Both texts must
 * match byte for byte what was signed.
 */
using System;
using System.Text;
using Common.Utilities.Logging;
using System.Security.Cryptography;
using Org.BouncyCastle.OpenSsl;
using BravaTo.Models;
using Org.BouncyCastle.Crypto.Parameters;
using System.IO;
using Ioc = Common.Utilities.Ioc.Container;
using System.Linq;

namespace BravaTo.Utilities
{
    // One method to verify the Hashes Signed by Apigee
    // One method to verify the Metadata Signed by Apigee
    internal class SignatureVerify : ISignatureVerify
    {
        private readonly ILogger _logger;
        private readonly IRsaPublicKeyHelper _rsaPublicKeyHelper;

        /// <summary>
        /// Passed only to the RSACryptoServiceProvider constructor; ImportParameters then replaces
        /// that key, so the imported modulus sets the size that is actually used.
        /// </summary>
        public int rsaKeyLength { get; set; }
        /// <summary>
        /// Public setters let a caller change the hash or padding before verifying; the values are
        /// read at each VerifyData call.
        /// </summary>
        public HashAlgorithmName HashAlgorithm { get; set; }
        public RSASignaturePadding signaturePadding { get; set; }

        public SignatureVerify()
        {
            rsaKeyLength = 4096;
            HashAlgorithm = HashAlgorithmName.SHA512;
            signaturePadding = RSASignaturePadding.Pkcs1;
            _rsaPublicKeyHelper = Ioc.Get<IRsaPublicKeyHelper>();
            _logger = Ioc.Get<ILogger>("LoggerForOEUInstallService");
        }

        public bool VerifyMetaDataSignature(InstallerPackageDetails metaData)
        {
            // Takes the environment-specific metadata key from IRsaPublicKeyHelper, which may
            // consult the registry on each call.
            var pubKey = _rsaPublicKeyHelper.GetMetaDataSignaturePublicKey();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeyLength);
            if (pubKey == null)
            {
                _logger.Log("Public key is null", LoggingLevel.Error);
                throw new Exception("Public key is null");
            }

            // Both signature and package must be present; content_signature itself is not checked
            // here.
            if (metaData?.signature == null || metaData.package == null)
            {
                _logger.Log("MetaData is null", LoggingLevel.Error);
                throw new Exception("MetaData is null");
            }

            PemReader pemReader = new PemReader(new StringReader(pubKey));
            try
            {
                // A PEM holding anything other than an RSA public key fails the cast, and a null
                // read fails on Modulus. Either case is caught below and reported only as "Invalid
                // public key".
                var publicKey = ((RsaKeyParameters)pemReader.ReadObject());

                RSAParameters rsaParams = new RSAParameters
                {
                    Modulus = publicKey.Modulus.ToByteArrayUnsigned(),
                    Exponent = publicKey.Exponent.ToByteArrayUnsigned(),
                };
                rsa.ImportParameters(rsaParams);
            }
            catch (Exception)
            {
                _logger.Log("Invalid public key", LoggingLevel.Error);
                throw new Exception("Invalid public key");
            }

            // Sits outside the try, so a signature that is not valid Base64 throws FormatException
            // straight to the caller.
            var signedBytes = Convert.FromBase64String(metaData.signature);
            // The signed text is whatever InstallerPackageDetails.ToString produces, so any change
            // to that output breaks every signature check.
            var message = Encoding.UTF8.GetBytes(metaData.ToString());

            // A mismatch returns false, not an exception; only missing or malformed inputs throw.
            return rsa.VerifyData(message, signedBytes, HashAlgorithm, signaturePadding);
        }

        /// <summary>
        /// computedHashes must be the exact string that was signed, since its UTF-8 bytes are
        /// verified as is.
        /// </summary>
        public bool VerifyPackageContentSignature(InstallerPackageDetails metaData,
            string computedHashes)
        {
            var pubKey = _rsaPublicKeyHelper.GetPackageSignaturePublicKey();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaKeyLength);
            if(pubKey == null)
            {
                _logger.Log("Public key is null", LoggingLevel.Error);
                // Throws InvalidDataException where the metadata check throws plain Exception, so
                // callers that catch by type see different exceptions from the two methods.
                throw new InvalidDataException("Public key is null");
            }

            if (metaData?.signature == null || metaData.package == null)
            {
                _logger.Log("MetaData is null", LoggingLevel.Error);
                throw new InvalidDataException("MetaData is null");
            }

            PemReader pemReader = new PemReader(new StringReader(pubKey));
            try
            {
                var publicKey = ((RsaKeyParameters)pemReader.ReadObject());

                RSAParameters rsaParams = new RSAParameters
                {
                    Modulus = publicKey.Modulus.ToByteArrayUnsigned(),
                    Exponent = publicKey.Exponent.ToByteArrayUnsigned(),
                };
                rsa.ImportParameters(rsaParams);
            }
            catch (Exception exception)
            {
                _logger.Log("Invalid public key", LoggingLevel.Error);
                _logger.LogException(exception, true);
                // Unlike the metadata check, the original parse exception is logged and rethrown
                // unchanged.
                throw;
            }

            // A null content_signature makes FromBase64String throw ArgumentNullException, since
            // only signature and package were checked above.
            var signedBytes = Convert.FromBase64String(metaData.package.content_signature);
            var message = Encoding.UTF8.GetBytes(computedHashes);

            return rsa.VerifyData(message, signedBytes, HashAlgorithm, signaturePadding);
        }

        /// <summary>
        /// Pure byte comparison, with no RSA: it shows the metadata's content signature equals
        /// signature bytes the caller read elsewhere.
        /// </summary>
        public bool VerifyContentSignatureMatchesDatFile(InstallerPackageDetails metaData,
            byte[] signatureBytes)
        {
            if (signatureBytes == null)
            {
                _logger.Log("Signature is null", LoggingLevel.Error);
                throw new InvalidDataException("Signature is null");
            }

            if (metaData?.signature == null || metaData.package == null)
            {
                _logger.Log("MetaData is null", LoggingLevel.Error);
                throw new InvalidDataException("MetaData is null");
            }

            // True only if the decoded bytes and signatureBytes have the same length and the same
            // values in the same order.
            return Convert.FromBase64String(metaData.package.content_signature)
                .SequenceEqual(signatureBytes);
        }
    }
}
