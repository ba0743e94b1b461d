/*
 * A list of resident users, plus ErrorBase's error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentUsersModel : ErrorBase
    {
        public List<ResidentUser> Users { get; set; }
    }
}
