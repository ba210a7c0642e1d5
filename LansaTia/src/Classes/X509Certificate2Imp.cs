using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using LansaTia.Interfaces;

namespace LansaTia.Classes
{
    //See: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509certificate2

    /// <summary>
    /// Provides an object-oriented wrapper for the X509Certificate2 class.
    /// </summary>
    /// <remarks>This class implements the IX509Certificate2 interface, allowing for easier access to and
    /// management of X.509 certificates. It exposes properties and methods that mirror the functionality of the
    /// underlying X509Certificate2 class, facilitating certificate operations such as importing, exporting, and
    /// verifying certificates. Use this class to work with X.509 certificates in a stateful manner, leveraging the
    /// comprehensive capabilities of the X509Certificate2 class.</remarks>
    internal class X509Certificate2Imp : IX509Certificate2
    {
        /// <summary>
        /// Specifies the cryptographic certificate associated with this instance.
        /// </summary>
        /// <remarks>This certificate is essential for operations requiring secure communication or
        /// authentication. Ensure that the certificate is valid and has not expired before use.</remarks>
        private X509Certificate2 _certificate;

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(X509Certificate2 certificate)
        {
            // Keeps the caller's instance rather than a copy, so the wrapper and the caller share
            // one certificate. Import, Reset, PrivateKey and FriendlyName changes show on both,
            // and Dispose disposes the caller's object. A null argument is stored as is, and every
            // instance member then throws NullReferenceException.
            _certificate = certificate;
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp()
        {
            // Starts with an empty certificate that holds no data. It is meant to be filled by one
            // of the Import overloads before any certificate property is read. GetCertContentType
            // and the CreateFrom methods still work on it because they never touch the wrapped
            // instance.
            _certificate = new X509Certificate2();
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(byte[] rawData)
        {
            // The bytes are parsed here, so data that cannot be parsed throws
            // CryptographicException at construction rather than on first use.
            _certificate = new X509Certificate2(rawData);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(string fileName)
        {
            // The file is read and parsed during construction, so a missing or unreadable file
            // fails here, not later.
            _certificate = new X509Certificate2(fileName);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(IntPtr handle)
        {
            // The handle must point to a valid unmanaged certificate context.
            _certificate = new X509Certificate2(handle);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(X509Certificate certificate)
        {
            // Builds a new X509Certificate2 from the argument. Unlike the first constructor,
            // Dispose on this wrapper disposes only that new object and leaves the argument to its
            // caller.
            _certificate = new X509Certificate2(certificate);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(byte[] rawData, string password)
        {
            // A string password stays in managed memory for the life of the string, which the
            // SecureString overloads avoid. Without flags the key is loaded with the default key
            // set.
            _certificate = new X509Certificate2(rawData, password);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(byte[] rawData, SecureString password)
        {
            _certificate = new X509Certificate2(rawData, password);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(string fileName, string password)
        {
            _certificate = new X509Certificate2(fileName, password);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(string fileName, SecureString password)
        {
            _certificate = new X509Certificate2(fileName, password);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(byte[] rawData, string password, X509KeyStorageFlags keyStorageFlags)
        {
            // keyStorageFlags decide where and how the private key is kept. Without Exportable, a
            // later PKCS#12 export of the private key fails. PersistKeySet leaves the key in its
            // key container after this object is disposed.
            _certificate = new X509Certificate2(rawData, password, keyStorageFlags);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(byte[] rawData, SecureString password, X509KeyStorageFlags keyStorageFlags)
        {
            _certificate = new X509Certificate2(rawData, password, keyStorageFlags);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(string fileName, string password, X509KeyStorageFlags keyStorageFlags)
        {
            _certificate = new X509Certificate2(fileName, password, keyStorageFlags);
        }

        /// <summary>
        /// Encapsulates an X.509 certificate used for secure communication and authentication.
        /// </summary>
        /// <remarks>This class encapsulates an X.509 certificate, providing properties and methods for
        /// accessing certificate details and performing operations such as import, export, and verification. It is
        /// essential for securing communications in applications that require authentication and encryption.</remarks>
        public X509Certificate2Imp(string fileName, SecureString password, X509KeyStorageFlags keyStorageFlags)
        {
            _certificate = new X509Certificate2(fileName, password, keyStorageFlags);
        }

        #region X509Certificate2
        //See: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509certificate2

        public X509Certificate2 Certificate { get { return _certificate; } }
        /// <summary>
        /// Every property reads through to the wrapped certificate on each call, and nothing is
        /// cached here. After Import or Reset they report the new content.
        /// </summary>
        public Oid SignatureAlgorithm { get { return _certificate.SignatureAlgorithm; } }
        public X500DistinguishedName SubjectName { get { return _certificate.SubjectName; } }
        public string SerialNumber { get { return _certificate.SerialNumber; } }
        /// <summary>
        /// RawData is the DER encoding of the certificate, the same bytes GetRawCertData returns.
        /// </summary>
        public byte[] RawData { get { return _certificate.RawData; } }
        public PublicKey PublicKey { get { return _certificate.PublicKey; } }

        /// <summary>
        /// The setter writes into the wrapped, possibly shared, certificate, as described at the
        /// first constructor.
        /// </summary>
        public AsymmetricAlgorithm PrivateKey { get { return _certificate.PrivateKey; } set { _certificate.PrivateKey = value; } }
        public bool HasPrivateKey { get { return _certificate.HasPrivateKey; } }
        /// <summary>
        /// NotBefore and NotAfter are in local time, so convert with ToUniversalTime before
        /// comparing them with UTC values.
        /// </summary>
        public DateTime NotBefore { get { return _certificate.NotBefore; } }
        public DateTime NotAfter { get { return _certificate.NotAfter; } }
        public X500DistinguishedName IssuerName { get { return _certificate.IssuerName; } }

        public string FriendlyName { get { return _certificate.FriendlyName; } set { _certificate.FriendlyName = value; } }
        public X509ExtensionCollection Extensions { get { return _certificate.Extensions; } }

        public bool Archived { get { return _certificate.Archived; } set { _certificate.Archived = value; } }
        public int Version { get { return _certificate.Version; } }
        /// <summary>
        /// Thumbprint is the SHA-1 hash as uppercase hex. Its 20 bytes give 40 characters, the same
        /// text as GetCertHashString.
        /// </summary>
        public string Thumbprint { get { return _certificate.Thumbprint; } }

        //Methods
        public X509ContentType GetCertContentType(byte[] rawData) { return X509Certificate2.GetCertContentType(rawData); }

        /// <summary>
        /// These calls are static on X509Certificate2, so the wrapped instance is not used and the
        /// result is the same on an empty wrapper.
        /// </summary>
        public X509ContentType GetCertContentType(string fileName) { return X509Certificate2.GetCertContentType(fileName); }
        public string GetNameInfo(X509NameType nameType, bool forIssuer) { return _certificate.GetNameInfo(nameType, forIssuer); }
        /// <summary>
        /// Each Import overload reloads the wrapped instance in place and replaces whatever it
        /// held. With the first constructor the caller's certificate changes too.
        /// </summary>
        public void Import(string fileName, SecureString password, X509KeyStorageFlags keyStorageFlags) { _certificate.Import(fileName, password, keyStorageFlags); }

        public void Import(string fileName, string password, X509KeyStorageFlags keyStorageFlags) { _certificate.Import(fileName, password, keyStorageFlags); }

        public void Import(byte[] rawData, SecureString password, X509KeyStorageFlags keyStorageFlags) { _certificate.Import(rawData, password, keyStorageFlags); }

        public void Import(byte[] rawData, string password, X509KeyStorageFlags keyStorageFlags) { _certificate.Import(rawData, password, keyStorageFlags); }
        public void Import(byte[] rawData) { _certificate.Import(rawData); }
        public void Import(string fileName) { _certificate.Import(fileName); }

        /// <summary>
        /// This method might change the underlying operating system resource
        /// </summary>
        public void Reset() { _certificate.Reset(); }

        public string ToString(bool verbose) { return _certificate.ToString(verbose); }
        public override string ToString() { return _certificate.ToString(); }
        /// <summary>
        /// Builds a chain under the default policy, including revocation checks, so it can wait on
        /// the network. Failure comes back as false with no reason attached.
        /// </summary>
        public bool Verify() { return _certificate.Verify();}

        /// <summary>
        /// A Win32 handle is the value of a handle as returned from the Win32 native API. This function returns 0 if the handle is invalid.
        /// </summary>
        [ComVisibleAttribute(false)]
        public IntPtr Handle { get { return _certificate.Handle; } }
                
        /// <summary>
        /// Name and encoding format of the issuer of the X.509 certificate.
        /// </summary>
        public string Issuer { get { return _certificate.Issuer; } }
        
        /// <summary>
        /// Name and encoding format of the parties to whom the key in an X.509 certificate was issued.
        /// </summary>
        public string Subject { get { return _certificate.Subject; } }

        /// <summary>
        /// Both factory methods are static and return a new base X509Certificate, not an
        /// X509Certificate2. The wrapped instance is neither used nor changed.
        /// </summary>
        public X509Certificate CreateFromCertFile(string filename) { return X509Certificate2.CreateFromCertFile(filename); }

        public X509Certificate CreateFromSignedFile(string filename) { return X509Certificate.CreateFromSignedFile(filename); }
        /// <summary>
        /// The interface does not derive from IDisposable, so a using block over the interface type
        /// does not compile and callers must call this explicitly. With the first constructor this
        /// disposes the caller's certificate.
        /// </summary>
        public virtual void Dispose() { _certificate.Dispose(); }
        /// <summary>
        /// Both Equals overloads compare the wrapped certificate with the argument. Passing another
        /// X509Certificate2Imp returns false because it is not an X509Certificate, so compare its
        /// Certificate property instead. GetHashCode follows the wrapped certificate, so equal
        /// certificates hash alike.
        /// </summary>
        [SecuritySafeCritical]
        public virtual bool Equals(X509Certificate other) { return _certificate.Equals(other); }

        /// <summary>
        /// [ComVisible(false)] - indicates: Not visible to COM clients
        /// </summary>
        [ComVisibleAttribute(false)]

        public override bool Equals(object obj) { return _certificate.Equals(obj); }

        /// <summary>
        /// [ComVisible(false)] - indicates: Not visible to COM clients
        /// </summary>
        [ComVisibleAttribute(false)]
        [SecuritySafeCritical]

        public virtual byte[] Export(X509ContentType contentType) { return _certificate.Export(contentType); }
        /// <summary>
        /// Exporting Pkcs12 or Pfx with the private key needs the key to have been loaded with the
        /// Exportable flag. The Cert content type returns the certificate alone, without the key.
        /// </summary>
        [SecuritySafeCritical]
        public virtual byte[] Export(X509ContentType contentType, SecureString password) { return _certificate.Export(contentType, password); }

        /// <summary>
        /// [ComVisible(false)] - indicates: Not visible to COM clients
        /// </summary>
        [ComVisibleAttribute(false)]
        [SecuritySafeCritical]

        public virtual byte[] Export(X509ContentType contentType, string password) { return _certificate.Export(contentType, password); }
        
        /// <summary>
        /// GetCertHash is the 20-byte SHA-1 hash of the certificate, and GetCertHashString renders
        /// it as 40 hex characters.
        /// </summary>
        public virtual byte[] GetCertHash() { return _certificate.GetCertHash(); }
        public virtual string GetCertHashString() { return _certificate.GetCertHashString(); }
        /// <summary>
        /// Both date strings use local time and the current culture's format, so they are for
        /// display, not for parsing or comparison.
        /// </summary>
        public virtual string GetEffectiveDateString() { return _certificate.GetEffectiveDateString(); }
        public virtual string GetExpirationDateString() { return _certificate.GetExpirationDateString(); }
        public virtual string GetFormat() { return _certificate.GetFormat(); }
        [SecuritySafeCritical]
        public override int GetHashCode() { return _certificate.GetHashCode(); }
        [SecuritySafeCritical]
        public virtual string GetKeyAlgorithm() { return _certificate.GetKeyAlgorithm(); }
        [SecuritySafeCritical]
        public virtual byte[] GetKeyAlgorithmParameters() { return _certificate.GetKeyAlgorithmParameters(); }
        [SecuritySafeCritical]
        public virtual string GetKeyAlgorithmParametersString() { return _certificate.GetKeyAlgorithmParametersString(); }        
        [SecuritySafeCritical]
        public virtual byte[] GetPublicKey() { return _certificate.GetPublicKey(); }
        /// <summary>
        /// The String variants render the matching byte array as hex, two characters per byte, so a
        /// 256-byte raw certificate gives 512 characters.
        /// </summary>
        public virtual string GetPublicKeyString() { return _certificate.GetPublicKeyString(); }
        [SecuritySafeCritical]
        public virtual byte[] GetRawCertData() { return _certificate.GetRawCertData(); }
        public virtual string GetRawCertDataString() { return _certificate.GetRawCertDataString(); }
        /// <summary>
        /// Byte order is little-endian, the reverse of the SerialNumber string. For example, serial
        /// "0A1B" gives the bytes 0x1B, 0x0A.
        /// </summary>
        [SecuritySafeCritical]
        public virtual byte[] GetSerialNumber() { return _certificate.GetSerialNumber(); }
        public virtual string GetSerialNumberString() { return _certificate.GetSerialNumberString(); }

        #endregion
    }
}
