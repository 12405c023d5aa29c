/*
 * Talks to the license server over one shared HttpClient built from StringResources.ServerUrl, and
 * defines the request and response shapes and the exceptions its methods throw. Activation and
 * demo requests send the machine's id and a fresh LicenseCrypt public key. They then decrypt the
 * server's wrapped reply with that same LicenseCrypt object into an ActivationResponse.
 * Non-success replies become exceptions, except in GetAttributeGroups, which falls back to a local
 * file. StringResources.Init must have set ServerUrl before any member here is first touched.
 */
using Obtavio.Licensing;
using ObtaVio.Logging;
using ObtaVio.Models;
using ObtaVio.Sources.Dialogs;
using ObtaVio.Sources.Models.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Windows;
using Attribute = Obtavio.Licensing.Attribute;
using Logger = ObtaVio.Logging.Logger;

namespace ObtaVio.Sources.Models
{
    /// <summary>
    /// Errors stays null unless the server's reply parsed as a validation response carrying field
    /// errors.
    /// </summary>
    public class LicenseRequestException : Exception
    {
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public Dictionary<string, List<string>> Errors { get; set; }
        public LicenseRequestException(string message, System.Net.HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }
    }
    public class LicenseValidationException : Exception
    {
        public Dictionary<string, List<string>> Errors { get; set; }
        public LicenseValidationException(string message, Dictionary<string, List<string>> errors) : base(message)
        {
            Errors = errors;
        }
    }

    /// <summary>
    /// RequestDemoLicense throws this when the server answers 202 Accepted; the message is the
    /// reply's Content text, and no license is returned.
    /// </summary>
    public class RequestAcceptedException : Exception
    {
        public RequestAcceptedException(string message) : base(message)
        {

        }
    }
    /// <summary>
    /// PublicKey can only be set inside this assembly; DeactivateLicense leaves it null.
    /// </summary>
    public class LicenseRequest
    {
        public string ProductKey { get; set; }
        public string Identifier { get; set; }
        public string PublicKey { get; internal set; }
    }
    public class ActivationResponse
    {
        public string ActivationKey { get; set; }
        public string ComputerId { get; set; }
        public Guid? ProductId { get; set; }
        public string ProductName { get; set; }
        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<Guid> Attributes { get; set; }
        public bool IsDemoLicense { get; set; }
        public bool ShouldCheckPeriodically { get; set; }
        public bool ShouldCheckTime { get; set; }
        public int CollaboLimit { get; set; }
        public DateTime MaintenanceEndDate { get; set; }
    }

    /// <summary>
    /// Filled from the server's JSON error body; ValidationErrorResponse adds a map from keys to
    /// lists of messages.
    /// </summary>
    public class ErrorResponse
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
        public int ReturnCode { get; set; }
    }
    public class ValidationErrorResponse : ErrorResponse
    {
        public Dictionary<string, List<string>> Errors { get; set; }
    }
    public class ObtaVioServiceHttpClient
    {
        /// <summary>
        /// Shape of a successful encrypted reply: Content.Password and Content.License are passed
        /// to LicenseCrypt.Decrypt in that order.
        /// </summary>
        private class EncryptedResponseContent
        {
            public string Password { get; set; }
            public string License { get; set; }
        }
        private class EncryptedResponse
        {
            public EncryptedResponseContent Content { get; set; }
        }
        private static readonly string baseAddress;
        static HttpClient client;
        /// <summary>
        /// Runs once per process. A missing or invalid ServerUrl makes new Uri throw here, and
        /// after a failed type initializer every later use of this class throws
        /// TypeInitializationException.
        /// </summary>
        static ObtaVioServiceHttpClient()
        {
            baseAddress = StringResources.ServerUrl;
            client = new HttpClient
            {
                BaseAddress = new Uri(baseAddress)
            };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
        /// <summary>
        /// Returns the decrypted license data for the key. The crypt object whose public key went
        /// with the request is the same one that does the decrypting.
        /// </summary>
        public static async Task<ActivationResponse> ActivateLicense(string activationCode)
        {
            MachineInfo m = new MachineInfo();
            var crypt = new Obtavio.Licensing.LicenseCrypt();
            var content = JsonContent.Create(new LicenseRequest
            {
                ProductKey = activationCode,
                Identifier = m.ComputerId,
                PublicKey = crypt.PublicKeyBase64,
            });
            var response = await client.PostAsync("/licsrv/RequestLicense", content);
            // The body is logged and read as a ValidationErrorResponse, preferring Message over
            // Title. Example: a reply carrying only the title Bad Request gives "Could not
            // activate key", a newline, then Bad Request. A body that is not JSON makes the
            // deserializer throw instead of this exception.
            if (!response.IsSuccessStatusCode)
            {
                var s = "Could not activate key";
                Logger.WriteLine("Could not activate key");
                var message = await response.Content.ReadAsStringAsync();
                Logger.WriteLine(message);
                var validationResponse = JsonConvert.DeserializeObject<ValidationErrorResponse>(message);
                if (validationResponse != null)
                {
                    s += "\n" + (validationResponse.Message ?? validationResponse.Title);
                }
                throw new LicenseRequestException(s, response.StatusCode)
                {
                    Errors = validationResponse?.Errors
                };

            }

            // The decrypted text is itself the JSON for an ActivationResponse.
            EncryptedResponse encryptedResponse = await response.Content.ReadAsAsync<EncryptedResponse>();
            string result = crypt.Decrypt(encryptedResponse.Content.Password, encryptedResponse.Content.License);
            var o = JsonConvert.DeserializeObject<ActivationResponse>(result);
            return o;

        }

        /// <summary>
        /// Sends only the key and this machine's id. Success is judged by status code alone, and
        /// the body is ignored.
        /// </summary>
        public static async Task DeactivateLicense(string activationCode)
        {
            MachineInfo m = new MachineInfo();
            var content = JsonContent.Create(new LicenseRequest
            {
                ProductKey = activationCode,
                Identifier = m.ComputerId
            });
            var response = await client.PostAsync("/licsrv/ReleaseLicense", content);

            if (!response.IsSuccessStatusCode)
            {
                throw new LicenseRequestException("Could not deactivate license for this PC", response.StatusCode);
            }
        }

        /// <summary>
        /// Any non-success status throws a plain Exception carrying the reason phrase.
        /// </summary>
        public static async Task<List<Attribute>> AttributeDescriptions()
        {
            var response = await client.GetAsync("/licsrv/Attributes/");
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"Could not get attribute details from webserver: {response.ReasonPhrase}");
            }
            var attributeList = await response.Content.ReadFromJsonAsync<List<Attribute>>();

            return attributeList;
        }
        public static async Task<List<ProductDescription>> GetDemoProducts(Guid companyId)
        {
            var response = await client.GetAsync($"/licsrv/DemoProducts/{companyId}");
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"Could not get the demo products from the webserver: {response.ReasonPhrase}");
            }
            var productList = await response.Content.ReadFromJsonAsync<List<ProductDescription>>();
            return productList;
        }

        /// <summary>
        /// A non-success status never throws here: the list comes from GroupIds.json in the app
        /// folder, or is empty if that file is missing or holds null. Network failures from
        /// GetAsync and unreadable file content still throw.
        /// </summary>
        public static async Task<List<Guid>> GetAttributeGroups()
        {
            var response = await client.GetAsync($"/licsrv/AttributeGroups");
            if (!response.IsSuccessStatusCode)
            {
                var fname = Utils.GetAppPath("GroupIds.json");
                if (System.IO.File.Exists(fname))
                {
                    var groupIds = JsonConvert.DeserializeObject<List<Guid>>(System.IO.File.ReadAllText(fname));
                    if (groupIds != null)
                    {
                        return groupIds;
                    }
                }
                return new List<Guid>();
            }
            var groups = await response.Content.ReadFromJsonAsync<List<Guid>>();
            return groups;
        }

        /// <summary>
        /// Fills ComputerId, PublicKey and HolderId on the passed FormData and appends custom
        /// software to its Software list, so the caller's object is changed. Calling twice with the
        /// same object appends the custom entries again.
        /// </summary>
        public static async Task<ActivationResponse> RequestDemoLicense(FormData data)
        {
            MachineInfo m = new MachineInfo();
            var crypt = new Obtavio.Licensing.LicenseCrypt();
            data.ComputerId = m.ComputerId;
            data.PublicKey = crypt.PublicKeyBase64;
            data.HolderId = StringResources.CompanyId;

            if (data.CustomSoftware != null)
            {
                // Entries are split on newlines and commas, trimmed, and blank ones dropped.
                // Example: "A, B\r\n\nC" yields A, B and C, since Trim removes the carriage
                // return.
                var customSoftwareList = data.CustomSoftware.Split(new[] { '\n', ',' })
                    .Select(s => s.Trim())
                    .Where(s => !string.IsNullOrWhiteSpace(s));
                data.Software.AddRange(customSoftwareList);
            }
            var content = JsonContent.Create(data);
            var response = await client.PostAsync("/licsrv/Demo", content);
            if (!response.IsSuccessStatusCode)
            {
                var s = $"Could not activate demo license.";
                Logger.WriteLine("Could not activate demo license");
                var message = await response.Content.ReadAsStringAsync();
                Logger.WriteLine(message);
                var validationResponse = JsonConvert.DeserializeObject<ValidationErrorResponse>(message);
                if (validationResponse != null)
                {
                    s += "\n" + (validationResponse.Message ?? validationResponse.Title);
                }
                throw new LicenseRequestException(s, response.StatusCode)
                {
                    Errors = validationResponse?.Errors
                };

            }
            // 202 Accepted counts as success, so it is tested after the failure branch. The reply
            // is then an ErrorResponse whose Content becomes the exception message.
            if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
            {
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>();
                throw new RequestAcceptedException(errorResponse.Content);
            }

            // As in ActivateLicense, the crypt object that decrypts is the one whose public key
            // was sent.
            EncryptedResponse encryptedResponse = await response.Content.ReadAsAsync<EncryptedResponse>();
            string result = crypt.Decrypt(encryptedResponse.Content.Password, encryptedResponse.Content.License);
            var o = JsonConvert.DeserializeObject<ActivationResponse>(result);
            return o;

        }
    }
}
