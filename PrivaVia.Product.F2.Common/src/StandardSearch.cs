/*
 * Predefined searches, each with an explicit number. The numbers skip 1 to 5, 8 and 13 to 15, so a
 * cast from a stored int may yield an unnamed value. New members must take unused numbers and
 * never shift existing ones.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Pre-defined searches that are used in the search tree or default listview search results
    /// Note that these are almost exactly equal to the SearchList definitions in esdhConstants.vb:1631
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum StandardSearch
    {
        /// <summary>
        /// The empty Description shows no text for this member. Since 0 is also the enum default,
        /// an unset field reads as no standard search.
        /// </summary>
        [Description("")]
        NoStandardSearch = 0,
        /// <summary>
        /// Many searches come as ForMe and ForMyUnit pairs on consecutive numbers, for example
        /// InboxForMe 6 and InboxForMyUnit 7.
        /// </summary>
        InboxForMe = 6,
        InboxForMyUnit = 7,
        InProgressForMe = 9,
        InProgressForMyUnit = 10,
        DeadlineTomorrowForMe = 11,
        DeadlineTomorrowForMyUnit = 12,
        RequistionToMyUnit = 16,
        RequistionFromMyUnit = 17,
        NoResposibleUnits = 18,
        NoResposibleInUnit = 19,
        F2MailFolderUnit = 20,
        F2MailFolderUnitWeek = 21,
        F2MailFolderForMe = 22,
        F2MailFolderForMeWeek = 23,
        DesktopForMe = 24,
        ArchiveForMe = 25,
        DesktopForMyUnit = 26,
        ArchiveForMyUnit = 27,
        DossiersForMyUnitToBePlaced = 28,
        SendDossiersByMe = 29,
        F2RequistionToMyUnit = 30,
        F2RequistionFromMyUnit = 31,
        OutboxForMe = 32,
        DossiersChattedByMe = 33,
        /// <summary>
        /// Binned 34, Private 35 and Library 36 share names with SearchTypes members, which are 1,
        /// 3 and 2 there, so casting between the two types mismatches them.
        /// </summary>
        Binned = 34,
        Private = 35,
        Library = 36,
        Everywhere = 37,
        MyAccess = 38,
        UnitAccess = 39,
        MyCases = 40,
        OtherEmployeesCases = 41,
        MyTasks = 42,
        OtherEmployeesTasks = 43,
        MyTasksToday = 44,
        OtherEmployeesTasksToday = 45,
        ResponsibleMe = 46,
        ResponsibleMyOrganization = 47,
        ResponsibleOtherOrganizations = 48,
        ResponsibleMeDue = 49,
        ResponsibleMeVeryDue = 50,
        CaseWorkerMeDue = 51,
        CaseWorkerMeVeryDue = 52,
        MyDocuments = 53,
        MyDraftDocuments = 54,
        AttachedFilesSearch = 55,
        OtherEmployeesDocuments = 56,
        OtherEmployeesDraftDocuments = 57,
        MyUnfinishedTasks = 58,
        PreviousEmployee_TaskToday = 59,
        PreviousEmployee_Tasks = 60,
        /// <summary>
        /// The favourites searches 61 to 67 use singular and plural names as distinct members, each
        /// with its own number.
        /// </summary>
        MyFavourites = 61,
        MyFavouritesBinned = 62,
        MyFavouriteBinned = 63,
        MyFavourite = 64,
        MyFavouriteFiled = 65,
        MyFavouritesFiled = 66,
        MyFavouritesOpen = 67
    }
}
