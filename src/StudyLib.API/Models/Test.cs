/*
 * Dated entry under a subject, linked by SubjectId.
 */
using System;

namespace StudyLib.Models
{
    public class Test
    {
        public long Id { get; set; }
        public long SubjectId { get; set; }
        public DateTime ApplicationDate { get; set; }
    }
}
