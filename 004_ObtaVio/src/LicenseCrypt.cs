/*
 * Holds an RSA key pair in a named machine-wide key container and uses XML Encryption to encrypt
 * license elements for a public key and to decrypt them with the container's private key.
 * PublicKey exports the container's public half as Base64 of ASCII XML, the same form Encrypt
 * expects in its publicKey argument. Encrypt wraps a fresh AES-256 session key with RSA PKCS#1
 * v1.5 and labels it with KeyName. Decrypt maps that same name to the container key, so both sides
 * must agree on KeyName. Cleanup deletes the key from the container, and the next provider opened
 * on it generates a new pair.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ObtaVio.Logging;

namespace ObtaVio
{
    public static class LicenseCrypt
    {
        /// <summary>
        /// Written into the KeyInfo of each encrypted session key and looked up by Decrypt, so a
        /// document is only decryptable while both use this name.
        /// </summary>
        private const string KeyName = "moreStereoLicenseKey";

        private static CspParameters mParameters;
        /// <summary>
        /// Built once and reused so every provider opens the same container; UseMachineKeyStore
        /// puts the key in the machine store instead of the current user's profile.
        /// </summary>
        private static CspParameters Parameters
        {
            get
            {
                if (mParameters == null)
                {
                    mParameters = new CspParameters();
                    mParameters.KeyContainerName = "MORESSTEREOLICENSE_01";
                    mParameters.Flags = CspProviderFlags.UseMachineKeyStore;
                }
                return mParameters;
            }
        }

        /// <summary>
        /// Cached Base64 text, null until the first successful read, so a failed read is retried on
        /// the next access.
        /// </summary>
        private static string mPublicKey;

        public static string PublicKey
        {
            get
            {
                if (string.IsNullOrEmpty(mPublicKey))
                {
                    try
                    {
                        // Opening a provider on the container creates a key pair when none is
                        // stored there yet.
                        using (RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(Parameters))
                        {
                            // ToXmlString(false) exports only the modulus and exponent, not the
                            // private parameters.
                            var publicKeyXml = rsaKey.ToXmlString(false);

                            var bytes = Encoding.ASCII.GetBytes(publicKeyXml);
                            mPublicKey = System.Convert.ToBase64String(bytes);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine("Error creating public key: {0}", ex.Message);
                        throw;
                    }
                }
                return mPublicKey;
            }
        }

        /// <summary>
        /// Setting PersistKeyInCsp to false before Clear removes the key from the container instead
        /// of only releasing the handle.
        /// </summary>
        public static void Cleanup()
        {
            using (RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(Parameters))
            {
                rsaKey.PersistKeyInCsp = false;
                rsaKey.Clear();
            }
        }

        public static void Decrypt(XDocument xdoc)
        {
            try
            {
                using (RSACryptoServiceProvider privateKey = new RSACryptoServiceProvider(Parameters))
                {
                    // convert XDocument (LINQ) into XmlDocument for EncryptedXml-Class
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xdoc.ToString());

                    EncryptedXml xml = new EncryptedXml(doc);
                    xml.AddKeyNameMapping(KeyName, privateKey);
                    // Sets the symmetric padding mode used when decrypting the element data. Any
                    // failure in this method is logged by message and rethrown.
                    xml.Padding = PaddingMode.ISO10126;
                    xml.DecryptDocument();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Error decrypting license xml: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Encrypts, in place, the first element whose tag is elementToEncryptName. publicKey must
        /// be Base64 of ASCII RSA key XML, as PublicKey produces. An absent element raises
        /// XmlException, and every failure is logged with the full exception and rethrown.
        /// </summary>
        public static void Encrypt(XmlDocument doc, string elementToEncryptName, string encryptionElementName, string publicKey)
        {

            try
            {
                // Get the element to encrypt.
                var publicKeyString = Convert.FromBase64String(publicKey);
                var publicKeyXml = Encoding.ASCII.GetString(publicKeyString);
                var elementToEncrypt = doc.GetElementsByTagName(elementToEncryptName)[0] as XmlElement;

                // Throw an XmlException if the element was not found.
                if (elementToEncrypt == null)
                {
                    throw new XmlException("The specified element was not found");
                }

                using (RSACryptoServiceProvider publicKeyProvider = new RSACryptoServiceProvider())
                {
                    publicKeyProvider.FromXmlString(publicKeyXml);
                    // KeySize 256 with the default 128-bit block makes this AES-256, matching the
                    // XmlEncAES256Url method declared on the EncryptedData.
                    using (RijndaelManaged sessionKey = new RijndaelManaged { KeySize = 256 })
                    {
                        // Create an EncryptedKey that contains the session key
                        EncryptedXml xmlEnc = new EncryptedXml();

                        // with a name
                        DataReference dataReference = new DataReference();
                        // The fragment points at the EncryptedData whose Id is set to the same
                        // encryptionElementName below, tying the encrypted key to the data it
                        // unlocks.
                        dataReference.Uri = "#" + encryptionElementName;


                        // Encrypt the element with the session key.
                        var encryptedData = xmlEnc.EncryptData(elementToEncrypt, sessionKey, false);

                        // The session key is wrapped with RSA PKCS#1 v1.5 (the false argument
                        // means no OAEP), matching the declared XmlEncRSA15Url method.
                        EncryptedKey encryptedKey = new EncryptedKey
                        {
                            CipherData = new CipherData(
                               EncryptedXml.EncryptKey(sessionKey.Key, publicKeyProvider, false)),
                            EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url)
                        };

                        encryptedKey.AddReference(dataReference);
                        encryptedKey.KeyInfo.AddClause(new KeyInfoName(KeyName));

                        // Create an EncryptedData object and populate it.
                        EncryptedData encryptedElement = new EncryptedData
                        {
                            Type = EncryptedXml.XmlEncElementUrl,
                            Id = encryptionElementName,
                            EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
                            KeyInfo = new KeyInfo()
                        };
                        encryptedElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
                        // EncryptData was given false, so it encrypted the whole element with its
                        // tags rather than only its content, matching Type XmlEncElementUrl and
                        // the whole-element ReplaceElement call.
                        encryptedElement.CipherData.CipherValue = encryptedData;

                        // Replace the plaintext XML element with an EncryptedData element.
                        EncryptedXml.ReplaceElement(elementToEncrypt, encryptedElement, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Error encrypting license xml: {0}", ex);
                throw;
            }
        }
    }

}
