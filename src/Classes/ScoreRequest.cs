/*
 * UserItemViewModel fills a goal with ScoreId as a fresh upper-case GUID, AssignedBy as the
 * giver's role and CreationDatetime in UTC, then posts it inside a ScoreAdminRequest.
 */
using System;

namespace AlsaLix.Classes
{
    /// <summary>
    /// A goal: ScorerId receives it, AssistantId gives it.
    /// </summary>
    public class ScoreRequest
    {
        #region Propiedades

        public string ScoreId { get; set; }

        public string ScorerId { get; set; }

        public string AssistantId { get; set; }

        public string CriteriaId { get; set; }

        public string Reason { get; set; }

        public string AssignedBy { get; set; }

        public DateTime CreationDatetime { get; set; }

        #endregion
    }
}
