/*
 * A user linked to the resident, with names, image URLs, role, email verification and last login;
 * IsSelected marks the phone book's current contact, and Id matches phone book ids.
 */
using System;

namespace SELDELOR.Genie.Shared.Models
{
    public class ResidentUserState
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public string ImageSmallUrl { get; set; }
        public string NickName { get; set; }
        public string Role { get; set; }
        public bool IsEmailVerified { get; set; }
        public DateTimeOffset? LastLogin { get; set; }
        public bool IsSelected { get; set; }
    }
}
