/*
 * Wraps the messages endpoints: fetching a resident's messages, uploading a voice message as
 * multipart form data, and logging that a message was opened. When the body is empty, the readers
 * return a model carrying an error message and severity 1 instead of throwing. Failures raised by
 * Execute still throw.
 */
using SELDELOR.Genie.ApiClient.Models;
using RestSharp;
using System;
using System.Configuration;
using System.Text.Json;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public class MessagesClient : BaseClient, IMessagesClient
    {
        private string _messagesPerUserString = ConfigurationManager.AppSettings["MessagesPerUser"];
        private const string Resource = "messages";

        public MessagesClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        public MessagesModel GetByResident(int residentId, short maxMessagesPerUser)
        {
            // For residentId 42 and maxMessagesPerUser 10 the resource becomes
            // "messages/resident/42/1?last=10", sent as a GET by default.
            var restRequest = new RestRequest($"{Resource}/resident/{residentId}/1?last={maxMessagesPerUser}");

            var response = Execute(restRequest);

            var residentMessages = response?.Content == null
                ? new MessagesModel
                {
                    ErrorMessage = RequestErrorMessage(restRequest),
                    ErrorSeverity = 1
                }
                : JsonSerializer.Deserialize<MessagesModel>(response.Content, GenieJsonSerializerOptions);

            return residentMessages;
        }

        public ErrorBase UploadVoice(VoiceMessageParams voiceMessage, bool skip = false)
        {
            const string endpoint = "messages/upload/voice-message";

            // A missing parameter is reported through the returned ErrorBase, not an exception.
            if (voiceMessage == null)
            {
                return new ErrorBase
                {
                    ErrorMessage = "Null parameter in UploadVoice: voiceMessage parameter is null.",
                    ErrorSeverity = 1
                };
            }

            // Multipart is forced so the file and the text fields travel together in one form
            // body.
            var restRequest = new RestRequest(endpoint, Method.Post) { AlwaysMultipartFormData = true };
            restRequest.AddFile("file", voiceMessage.FilePath);
            restRequest.AddParameter("userId", voiceMessage.UserId);
            restRequest.AddParameter("residentId", voiceMessage.ResidentId);
            restRequest.AddParameter("messageTypeId", voiceMessage.MessageTypeId);

            // A null thread id leaves the field out of the form rather than sending an empty
            // value.
            if (voiceMessage.MessageThreadId.HasValue) restRequest.AddParameter("messageThreadId", voiceMessage.MessageThreadId.Value);

            restRequest.AddParameter("subject", voiceMessage.Subject);
            restRequest.AddParameter("description", voiceMessage.Description);
            restRequest.AddParameter("voiceFilename", voiceMessage.VoiceFilename);
            restRequest.AddParameter("deviceInfo", voiceMessage.DeviceInfo);
            restRequest.AddParameter("messageLength", voiceMessage.MessageLength);

            // With skip set, the request is fully built but never sent, and an empty ErrorBase
            // with no message is returned.
            if (skip)
            {
                return new ErrorBase();
            }

            var response = Execute(restRequest);

            // The reply body itself is parsed as an ErrorBase.
            var result = response.Content == null
                ? new ErrorBase
                {
                    ErrorMessage = "Endpoint '" + endpoint + "' returned null",
                    ErrorSeverity = 1
                }
                : JsonSerializer.Deserialize<ErrorBase>(response.Content, GenieJsonSerializerOptions);

            return result;
        }

        public void MarkMessageOpened(int messageId)
        {
            var restRequest = new RestRequest($"{Resource}/log/{messageId}");

            var response = Execute(restRequest);

            // Execute lets a non-OK status through when RestSharp recorded no exception, so any
            // unsuccessful response is turned into an exception here.
            if (!response.IsSuccessful)
            {
                throw new ApplicationException(
                    $"Failed to mark message 'opened' (messageId {messageId}). Response error message: {response.ErrorMessage}");
            }
        }
    }
}
