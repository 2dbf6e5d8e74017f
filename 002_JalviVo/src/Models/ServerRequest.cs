using Newtonsoft.Json;

namespace JalviVo.Models
{
    /// <summary>
    /// The body of the HTML upload: the (compressed) page under "htmlContent".
    /// </summary>
    public class ServerRequest<T>
    {
        public ServerRequest(T content)
        {
            Content = content;
        }

        [JsonProperty("htmlContent")]
        public T Content { get; }
    }
}
