/*
 * Serializable record of one user's editing session: user name, user id, start time and editor
 * specialization. The parameterless constructor leaves every property at its default value, and
 * the other constructor sets all four at once.
 */
using System;
using PrivaVia.DocumentEditors;
using System.Security.Principal;
using System.Resources;

namespace PrivaVia
{
    [Serializable]
    public class ConcurrentEditorInfo
    {
        public string UserName { get; set; }
        public int UserId { get; set; }
        public DateTime StartTime { get; set; }
        public EditorSpecializationEnum EditorSpecialization { get; set; }

        public ConcurrentEditorInfo()
        {
        }

        public ConcurrentEditorInfo(string userName, int userId, DateTime startTime, EditorSpecializationEnum editorSpecialization)
        {
            UserName = userName;
            UserId = userId;
            StartTime = startTime;
            EditorSpecialization = editorSpecialization;
        }
    }
}
