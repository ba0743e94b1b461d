/*
 * A list of messages, plus ErrorBase's error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class MessagesModel : ErrorBase
    {
        public List<Message> Messages { get; set; }
    }
}
