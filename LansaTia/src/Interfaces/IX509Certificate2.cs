using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace LansaTia.Interfaces
{
    //See: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509certificate2

    /// <summary>
    /// Represents a layer of abstraction for X509Certificate2
    /// </summary>
    public interface IX509Certificate2
    {
        #region X509Certificate2
        //See: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509certificate2

        /// <summary>
        /// Specifies the cryptographic certificate associated with this instance.
        /// </summary>
        /// <remarks>This certificate is essential for operations requiring secure communication or
        /// authentication. Ensure that the certificate is valid and has not expired before use.</remarks>
        X509Certificate2 Certificate { get; }

        /// <summary>
        /// Gets the signature algorithm associated with the certificate.
        /// </summary>
        /// <remarks>The signature algorithm identifies the algorithm used to create the certificate's
        /// signature. It is essential for verifying the integrity and authenticity of the certificate.</remarks>
        Oid SignatureAlgorithm { get; }

        /// <summary>
        /// Gets the subject name associated with the certificate.
        /// </summary>
        /// <remarks>The subject name is a unique identifier for the certificate owner, typically
        /// containing information such as organization and location. It is used for authentication and identification
        /// purposes in secure communications.</remarks>
        X500DistinguishedName SubjectName { get; } 

        /// <summary>
        /// Gets the serial number associated with the certificate.
        /// </summary>
        /// <remarks>The serial number is a unique identifier for the certificate, crucial for validation
        /// purposes. It ensures that each certificate can be distinctly identified within a certificate authority's
        /// records.</remarks>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the raw data of the certificate.
        /// </summary>
        byte[] RawData { get; }

        /// <summary>
        /// Specifies the cryptographic key associated with the certificate, used for encryption and verification
        /// processes.
        /// </summary>
        /// <remarks>This property provides access to the public key, which is essential for secure
        /// communications in protocols such as TLS. The public key can be used to verify signatures and encrypt data,
        /// ensuring that only the holder of the corresponding private key can decrypt the information.</remarks>
        PublicKey PublicKey { get; } 

        /// <summary>
        /// Gets or sets the private key associated with the certificate, used for encryption and decryption processes.
        /// </summary>
        /// <remarks>The private key is critical for secure communications, allowing the certificate
        /// holder to decrypt messages encrypted with the corresponding public key. Ensure that the private key is
        /// securely managed to prevent unauthorized access.</remarks>
        AsymmetricAlgorithm PrivateKey { get; set; } 

        /// <summary>
        /// Gets a value indicating whether the certificate contains a private key.
        /// </summary>
        bool HasPrivateKey { get; }

        /// <summary>
        /// Returns the date and time of when the certificate was first issued.
        /// </summary>
        /// <returns>The date and time (local time) of when the certificate was first issued.</returns>
        DateTime NotBefore { get; }

        /// <summary>
        /// Returns the date and time of when the certificate expired. You can compare this value to the current date to see if the certificate is still valid.
        /// </summary>
        /// <returns>The date and time (local time) of when the certificate expired.</returns>
        DateTime NotAfter { get; }

        /// <summary>
        /// Gets the X.500 distinguished name of the certificate issuer.
        /// </summary>
        /// <remarks>The issuer name indicates the authority that issued the certificate, providing
        /// essential information about the certificate's origin. This name is crucial for validating the certificate
        /// and establishing trust in secure communications.</remarks>
        X500DistinguishedName IssuerName { get; } 

        /// <summary>
        /// Gets or sets the associated alias for the certificate.
        /// </summary>
        string FriendlyName { get; set; } 

        /// <summary>
        /// Gets a collection of X.509 certificate extensions.
        /// </summary>
        X509ExtensionCollection Extensions { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the certificate is archived.
        /// </summary>
        /// <remarks>Archiving a certificate may impact its availability and usability in various
        /// operations. Ensure to manage archived certificates appropriately to maintain security and compliance.</remarks>
        bool Archived { get; set; }

        /// <summary>
        /// Gets the version number of the X.509 certificate.
        /// </summary>
        /// <remarks>The version indicates the format of the certificate, such as V1, V2, or V3,
        /// influencing compatibility with different systems and features.</remarks>
        int Version { get; } 

        /// <summary>
        /// Gets the thumbprint of the X.509 certificate.
        /// </summary>
        /// <remarks>The thumbprint is a unique identifier for the certificate, typically used for
        /// validation and trust purposes in secure communications.</remarks>
        string Thumbprint { get; }

        //Methods
        X509ContentType GetCertContentType(byte[] rawData);
        /// <summary>
        /// GetCertContentType, CreateFromCertFile and CreateFromSignedFile look only at their
        /// argument. Implementations therefore return the same result on any instance, including an
        /// empty one.
        /// </summary>
        X509ContentType GetCertContentType(string fileName);
        string GetNameInfo(X509NameType nameType, bool forIssuer);
        /// <summary>
        /// Import overloads replace the content of the existing object in place, and anything else
        /// holding the same certificate sees the change.
        /// </summary>
        void Import(string fileName, SecureString password, X509KeyStorageFlags keyStorageFlags);

        void Import(string fileName, string password, X509KeyStorageFlags keyStorageFlags);

        void Import(byte[] rawData, SecureString password, X509KeyStorageFlags keyStorageFlags);

        /// <summary>
        /// The string-password overloads keep the password in a managed string. Prefer the
        /// SecureString ones where the caller already holds one.
        /// </summary>
        void Import(byte[] rawData, string password, X509KeyStorageFlags keyStorageFlags);
        void Import(byte[] rawData);
        void Import(string fileName);

        /// <summary>
        /// This method might change the underlying operating system resource
        /// </summary>
        void Reset();

        /// <summary>
        /// ToString(true) gives a multi-line form with more detail, such as extensions, than the
        /// single-line form.
        /// </summary>
        string ToString(bool verbose);
        /// <summary>
        /// Object already supplies ToString, GetHashCode and Equals(object), so every
        /// implementation meets these members without writing them. A test double that does not
        /// override them falls back to object's defaults.
        /// </summary>
        string ToString();
        /// <summary>
        /// Only a bool comes back, so callers that need the reason must build an X509Chain from
        /// Certificate themselves.
        /// </summary>
        bool Verify();

        /// <summary>
        /// A Win32 handle is the value of a handle as returned from the Win32 native API. This function returns 0 if the handle is invalid.
        /// </summary>
        [ComVisibleAttribute(false)]
        IntPtr Handle { get; }

        /// <summary>
        /// Name and encoding format of the issuer of the X.509 certificate.
        /// </summary>
        string Issuer { get; }

        /// <summary>
        /// Name and encoding format of the parties to whom the key in an X.509 certificate was issued.
        /// </summary>
        string Subject { get; }

        X509Certificate CreateFromCertFile(string filename);

        X509Certificate CreateFromSignedFile(string filename);
        /// <summary>
        /// This interface does not derive from IDisposable, so a using block over an
        /// IX509Certificate2 variable does not compile. Call Dispose explicitly, for example in a
        /// finally block.
        /// </summary>
        void Dispose();
        /// <summary>
        /// Takes the concrete certificate, not another IX509Certificate2, so to compare two
        /// wrappers pass the other one's Certificate.
        /// </summary>
        [SecuritySafeCritical]
        bool Equals(X509Certificate other);

        /// <summary>
        /// [ComVisible(false)] - indicates: Not visible to COM clients
        /// </summary>
        [ComVisibleAttribute(false)]

        bool Equals(object obj);

        /// <summary>
        /// [ComVisible(false)] - indicates: Not visible to COM clients
        /// </summary>
        [ComVisibleAttribute(false)]
        [SecuritySafeCritical]

        byte[] Export(X509ContentType contentType);
        /// <summary>
        /// A private key can be exported only if it was loaded as exportable.
        /// </summary>
        [SecuritySafeCritical]
        byte[] Export(X509ContentType contentType, SecureString password);

        /// <summary>
        /// [ComVisible(false)] - indicates: Not visible to COM clients
        /// </summary>
        [ComVisibleAttribute(false)]
        [SecuritySafeCritical]

        byte[] Export(X509ContentType contentType, string password);
        /// <summary>
        /// The hash is SHA-1, 20 bytes, and its hex form matches Thumbprint.
        /// </summary>
        byte[] GetCertHash();
        string GetCertHashString();
        string GetEffectiveDateString();
        string GetExpirationDateString();
        string GetFormat();
        [SecuritySafeCritical]
        int GetHashCode();
        [SecuritySafeCritical]
        string GetKeyAlgorithm();
        [SecuritySafeCritical]
        byte[] GetKeyAlgorithmParameters();
        [SecuritySafeCritical]
        string GetKeyAlgorithmParametersString();
        [SecuritySafeCritical]
        byte[] GetPublicKey();
        string GetPublicKeyString();
        [SecuritySafeCritical]
        byte[] GetRawCertData();
        string GetRawCertDataString();
        /// <summary>
        /// Returned little-endian, so the byte order is reversed relative to SerialNumber.
        /// </summary>
        [SecuritySafeCritical]
        byte[] GetSerialNumber();
        string GetSerialNumberString();

        #endregion

    }
}
