// Replacement for the Unity OpenAI client package: real HTTP to {OPENAI_BASE_URL} (default the public API) for chat
// completions and audio transcriptions only; leaves out every other endpoint and option. Throws on an HTTP error or a malformed reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace OpenAI
{
    public class OpenAIApi
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
        private readonly string apiKey;

        /// <summary>
        /// A null key is sent here as an empty Bearer token; the Unity OpenAI package instead reads
        /// a saved key from its configuration file when none is passed.
        /// </summary>
        public OpenAIApi(string apiKey = null)
        {
            this.apiKey = apiKey;
        }

        private static string BaseUrl => (Environment.GetEnvironmentVariable("OPENAI_BASE_URL") is { Length: > 0 } url ? url : "https://api.openai.com/v1").TrimEnd('/');

        public async Task<CreateChatCompletionResponse> CreateChatCompletion(CreateChatCompletionRequest request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            var response = await Send<CreateChatCompletionResponse>("/chat/completions", content).ConfigureAwait(false);
            if (response.Choices == null || response.Choices.Count == 0 || response.Choices[0].Message == null)
            {
                throw new InvalidDataException("OpenAI reply has no choices");
            }
            return response;
        }

        public async Task<CreateAudioResponse> CreateAudioTranscription(CreateAudioTranscriptionsRequest request)
        {
            var file = new ByteArrayContent(request.FileData.Data);
            file.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");
            var content = new MultipartFormDataContent { { file, "file", request.FileData.Name }, { new StringContent(request.Model), "model" } };
            var response = await Send<CreateAudioResponse>("/audio/transcriptions", content).ConfigureAwait(false);
            if (response.Text == null)
            {
                throw new InvalidDataException("OpenAI reply has no text");
            }
            return response;
        }

        private async Task<T> Send<T>(string path, HttpContent content) where T : class
        {
            var message = new HttpRequestMessage(HttpMethod.Post, BaseUrl + path) { Content = content };
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey ?? "");
            using var response = await client.SendAsync(message).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("OpenAI request " + path + " failed: " + (int)response.StatusCode + " " + body);
            }
            return JsonConvert.DeserializeObject<T>(body) ?? throw new InvalidDataException("OpenAI reply is empty");
        }
    }

    public class ChatMessage
    {
        [JsonProperty("role")] public string Role;
        [JsonProperty("content")] public string Content;
    }

    public class CreateChatCompletionRequest
    {
        [JsonProperty("model")] public string Model;
        [JsonProperty("messages")] public List<ChatMessage> Messages;
    }

    public class ChatChoice
    {
        [JsonProperty("message")] public ChatMessage Message;
    }

    public class CreateChatCompletionResponse
    {
        [JsonProperty("choices")] public List<ChatChoice> Choices;
    }

    public class FileData
    {
        public byte[] Data;
        public string Name;
    }

    public class CreateAudioTranscriptionsRequest
    {
        public string Model;
        public FileData FileData;
    }

    public class CreateAudioResponse
    {
        [JsonProperty("text")] public string Text;
    }
}
