/*
 * A resident's user: string id, name, nickname, picture, role, an email-verified flag and a
 * nullable last login time.
 */
using System;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string Picture { get; set; }
        public string Role { get; set; }
        public bool IsEmailVerified { get; set; }
        public DateTimeOffset? LastLogin { get; set; }
    }
}
