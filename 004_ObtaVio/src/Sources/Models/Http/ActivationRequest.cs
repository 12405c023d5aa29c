/*
 * Request body holding a single product key string.
 */
namespace ObtaVio.Sources.Models.Http
{
    class ActivationRequest
    {
        public string ProductKey { get; set; }
    }
}
