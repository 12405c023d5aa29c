// Stand-in for the maker's licensing library: products kept on disk per company, the machine's id
// and the decryption of the licence server's answer. It makes no key or product of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Obtavio.Licensing
{
    public enum LicenseState
    {
        NotYetValid,
        Expired,
        Valid
    }

    public class LicenseHolder
    {
        public string CompanyName { get; }

        /// <summary>Products are kept per company name; the id is not used here.</summary>
        public LicenseHolder(Guid id, string companyName)
        {
            CompanyName = companyName;
        }
    }

    /// <summary>A product as the licence server grants it.</summary>
    public class ProductData
    {
        public string ActivationKey { get; set; }
        public Guid? ProductKey { get; set; }
        public string ComputerId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public Guid ProductCode { get; set; }
        public string DisplayName { get; set; }
        public Guid LicenseGroup { get; set; }
        public string GroupName { get; set; }
        public Guid[] Attributes { get; set; }
        public bool IsDemoLicense { get; set; }
        public bool ShouldCheckPeriodically { get; set; }
        public bool ShouldCheckTime { get; set; }
        public int CollaboLimit { get; set; }
        public DateTime MaintenanceEndDate { get; set; }
    }

    /// <summary>An installed product, whose state follows from its dates.</summary>
    public class Product
    {
        public ProductData Data { get; private set; }

        public static Product Create(string json) => new Product { Data = JsonConvert.DeserializeObject<ProductData>(json) };

        public string ActivationKey => Data.ActivationKey;
        public Guid Key => Data.ProductKey ?? Guid.Empty;
        public Guid Code => Data.ProductCode;
        public Guid GroupId => Data.LicenseGroup;
        public string GroupName => Data.GroupName;
        public string DisplayName => Data.DisplayName;
        public DateTime StartDate => Data.FromDate;
        public DateTime StopDate => Data.ExpirationDate;
        public bool IsDemoLicense => Data.IsDemoLicense;
        public DateTime MaintenanceEndDate => Data.MaintenanceEndDate;
        public List<Attribute> Attributes => (Data.Attributes ?? new Guid[0]).Select(id => new Attribute { Id = id }).ToList();

        public LicenseState State
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                if (now < StartDate.ToUniversalTime()) return LicenseState.NotYetValid;
                if (now > StopDate.ToUniversalTime()) return LicenseState.Expired;
                return LicenseState.Valid;
            }
        }
    }

    /// <summary>
    /// Keeps each product as JSON protected for the current user, in a file named by its activation
    /// key in the holder company's folder under the local application data. Files that do not
    /// unprotect are skipped.
    /// </summary>
    public class LicenseManager
    {
        public LicenseHolder Holder { get; set; }

        private static string GetFolder(string companyName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, "Licenses");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private string GetPath(string activationKey) => Path.Combine(GetFolder(Holder.CompanyName), activationKey.ToUpperInvariant() + ".json");

        private static Product Read(string path)
        {
            try
            {
                return Product.Create(Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser)));
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static IEnumerable<Product> GetInstalledProducts(string companyName)
            => Directory.GetFiles(GetFolder(companyName), "*.json").Select(Read).Where(product => product != null);

        /// <summary>Returns null when no product is stored under that key.</summary>
        public Product LoadProduct(string activationKey)
        {
            string path = GetPath(activationKey);
            return File.Exists(path) ? Read(path) : null;
        }

        public void UpdateProduct(Product product)
            => File.WriteAllBytes(GetPath(product.ActivationKey), ProtectedData.Protect(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(product.Data)), null, DataProtectionScope.CurrentUser));

        public void DeleteProduct(string activationKey) => File.Delete(GetPath(activationKey));
    }

    public class MachineInfo
    {
        /// <summary>A hash of the machine's name, the same on every call.</summary>
        public string ComputerId
        {
            get
            {
                using (SHA256 sha = SHA256.Create())
                {
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "");
                }
            }
        }
    }

    /// <summary>
    /// A fresh RSA key pair per instance. The server encrypts the licence with AES (CBC, the IV
    /// before the cipher text) and sends that AES key encrypted with the public key (OAEP).
    /// </summary>
    public class LicenseCrypt
    {
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);

        /// <summary>Base64 of the public key's XML.</summary>
        public string PublicKeyBase64 => Convert.ToBase64String(Encoding.ASCII.GetBytes(rsa.ToXmlString(false)));

        public string Decrypt(string password, string license)
        {
            byte[] cipher = Convert.FromBase64String(license);
            using (Aes aes = Aes.Create())
            {
                aes.Key = rsa.Decrypt(Convert.FromBase64String(password), true);
                aes.IV = cipher.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 16, cipher.Length - 16));
                }
            }
        }
    }
}
