/*
 * A study group and its candidate rows. Its members are the candidates with status Сокурсник,
 * worked out in memory rather than stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using StudyLib.API.Data;

namespace StudyLib.API.Models
{
    public class Group
    {
        public long Id { get; set; }
        public string FullName { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public List<GroupCandidate> Candidates { get; set; }

        [NotMapped]
        public IEnumerable<ApplicationUser> Users
        {
            get
            {
                // Null when Candidates was not loaded. Entries are null when candidates were
                // loaded without their ApplicationUser, as in GetGroups.
                return Candidates?
                    .Where(c => c.Status == GroupCandidateStatus.Сокурсник)
                    .Select(c => c.ApplicationUser);
            }
        }
    }
}
