/*
 * Stored as an integer, Сокурсник 0 and Пропуск 1, so reordering the members alters the meaning of
 * stored rows.
 */
namespace StudyLib.API.Models
{
    public enum GroupCandidateStatus
    {
        Сокурсник,
        Пропуск
    }
}
