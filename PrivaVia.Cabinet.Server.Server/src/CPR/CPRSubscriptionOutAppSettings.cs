using PrivaVia.DBAppSettings;
using System;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
    /// <summary>
    /// Settings that shape the CPR subscription out file. Each line is built from an action code,
    /// the CPR number, the middle digits and optional postfix text, and the filename gets a
    /// postfix.
    /// </summary>
    public class CPRSubscriptionOutAppSettings
    {
        /// <summary>
        /// If <c>true</c>, all CPR numbers will be written to CPR subscription out file
        /// </summary>
        public static readonly DBAppSetting<bool> OutputAllCPRNumbers = new DBAppSetting<bool>(
            "OutputAllCPRNumbers",
            false,
            "Determines whether all CPR numbers in the system should be written to a file",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// If <c>true</c>, parties on case closed beyond period independent variable will not be written to CPR subscription out file
        /// </summary>
        public static readonly DBAppSetting<bool> DoNotSubscribeToPartiesOnCasesClosedForSomeTime = new DBAppSetting<bool>(
            "DoNotSubscribeToPartiesOnCasesClosedForSomeTime",
            false,
            "Include all or only recently active parties in the output file.\n\n" +
            "True: Only parties on active cases or cases that have been recently closed are extracted to CPR subscription out file. The setting 'HowLongCasesShouldBeClosedBeforeNotSubscribingToParties' specifies how long a case must have been closed, before the party is excluded.\n" +
            "False: Parties on all cases (active and closed) are extracted to the CPR subscription out file.",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// If the case is closed, how long should the setting to ignore closed cases not be active. Used to find out if parties should be added to the subscriptions or not.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> HowLongCasesShouldBeClosedBeforeNotSubscribingToParties = new DBAppSetting<TimeSpan>(
            "HowLongCasesShouldBeClosedBeforeNotSubscribingToParties",
            TimeSpan.FromDays(90),

            "If the setting 'DoNotSubscribeToPartiesOnCasesClosedForSomeTime' = True, then this setting specifies how long time should pass after the case was closed, before the involved party will not be extracted to from the CPR subscription out file."
            + "\n\nDefault is 90 days.\n" +
            "Please note that 35 days must be written as '35.00:00:00'.\n" +
            "Write '0' if involved parties on closed cases should not be extracted to the CPR subscription out file - no matter how long the case has been closed for.",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// The text that all CPR numbers should start with, when <see cref="OutputAllCPRNumbers"/> is true,
        /// - in the CPR subscription out file
        /// </summary>
        public static readonly DBAppSetting<string> AllCPRActionText = new DBAppSetting<string>(
            "AllCPRActionText",
            "AL",
            "The CPR prefix to use when OutputAllCPRNumbers is true.",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// The text that all CPR numbers to be created should start with
        /// </summary>
        public static readonly DBAppSetting<string> CreateAction = new DBAppSetting<string>(
          "CreateAction",
          "OP",
          "The code used for subscribing a person",
          DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// The customer number to the CPR subscription service
        /// </summary>
        public static readonly DBAppSetting<string> CustomerNumber = new DBAppSetting<string>(
            "CustomerNumber",
            "9999",
            "Customer number to the CPR subscription service",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// The text that all CPR numbers to be deleted in CPR should start with
        /// </summary>
        public static readonly DBAppSetting<string> DeleteAction = new DBAppSetting<string>(
          "DeleteAction",
          "SL",
          "The code used for unsubscribing a party",
          DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// CPR numbers are subscribed if this file exists
        /// </summary>
        public static readonly DBAppSetting<string> FileWithCPRNumbersToBeCreated = new DBAppSetting<string>(
            "FileWithCPRNumbersToBeCreated",
            @"C:\tmp\CPRNumbersToBeCreated.txt",
            "If this file exists, the CPR numbers will be added to the list containing the parties who we now wish to subscribe to.",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// CPR numbers are unsubscribed if this file exists
        /// </summary>
        public static readonly DBAppSetting<string> FileWithCPRNumbersToBeDeleted = new DBAppSetting<string>(
            "FileWithCPRNumbersToBeDeleted",
            @"C:\tmp\CPRNumbersToBeDeleted.txt",
            "If this file exists, the CPR numbers will be added to the list containing the parties for whom subscription is unwanted.",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// 06 is the first version (definition) of CPR integration
        /// </summary>
        public static readonly DBAppSetting<string> IncomingDataType = new DBAppSetting<string>(
            "IncomingDataType",
            "06",
            "The code specifying the format used in the CPR subscription file",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// i503301 is the fixed customerjournal
        /// </summary>
        public static readonly DBAppSetting<string> OutputFilenamePostfix = new DBAppSetting<string>(
            "OutputFilenamePostfix",
            "i503301",
            "The postfix used after the filename of the CPR subscription file",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// The output folder
        /// </summary>
        public static readonly DBAppSetting<string> OutputFolder = new DBAppSetting<string>(
            "OutputFolder",
            @"C:\tmp\Export",
            "The location of the folder to contain the output file",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// Optional text after CPR number
        /// </summary>
        public static readonly DBAppSetting<string> PostfixText = new DBAppSetting<string>(
            "PostfixText",
            string.Empty,
            "Optional postfix text written after a CPR number",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);

        /// <summary>
        /// The two numbers in the middle of a CPR subscription file line
        /// </summary>
        public static readonly DBAppSetting<string> TwoNumbers = new DBAppSetting<string>(
            "TwoNumbers",
            "00",
            "This setting specifies the two numbers in the middle.",
            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.CPRSubscriptionOut);
    }
}
