/*
 * Declares the database-backed settings for the CAI service, each built through the same fluent
 * chain: a key, a default value, a description, restriction to the PrivaViaSetter privilege, the
 * CAI group and the client-side mark. As static readonly fields, each setting object is built
 * once, when the class is first used, and is then shared by every reader.
 */
using System;
using System.Linq;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.CAI;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public static class CAIAppSettings
    {
        /// <summary>
        /// The key is a literal string rather than nameof, so renaming the field does not rename
        /// the stored key. The default points at port 7273 on localhost.
        /// </summary>
        public static readonly DBAppSetting<string> CAIServiceUrl = DBAppSettingFactory.New("CAIServiceUrl")
            .AndDefaultValue("https://localhost:7273")
            .WithDescription("The base url of the CAI service, onto which requests can be made")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.CAI)
            .SetClientSide();

        /// <summary>
        /// The default is AIProviderType.GPT; typing the setting as the enum limits it to that
        /// enum's members in code.
        /// </summary>
        public static readonly DBAppSetting<AIProviderType> CAIProvider = DBAppSettingFactory.New(nameof(CAIProvider))
            .AndDefaultValue(AIProviderType.GPT)
            .WithDescription("The provider (ChatGPT, Llama etc.) which should be used by the CAIService")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.CAI)
            .SetClientSide();

        public static readonly DBAppSetting<string> CAIPromptsFolder = DBAppSettingFactory.New(nameof(CAIPromptsFolder))
            .AndDefaultValue("CAIPrompts")
            .WithDescription("Directory to place cai standard prompt .json files")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.CAI)
            .SetClientSide();

        /// <summary>
        /// By the description's rule of about four characters per token, the default of 128000
        /// characters matches a context of 128000 / 4 = 32000 tokens.
        /// </summary>
        public static readonly DBAppSetting<int> CAIMaxPromptLength = DBAppSettingFactory.New(nameof(CAIMaxPromptLength))
            .AndDefaultValue(128000)
            .WithDescription("Max length (in characters) of the prompt to send to CAIService. This should be adjusted based on which LLM is used. Different models support different context lengths. Please note that the context length of a LLM is usually defined in terms of tokens. To approximate the number of characters, multiply this value by 4. For example if the LLM has context length of 4096, the value for CAIMaxPromptLength can be set to 4 x 4096 = 16384.")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.CAI)
            .SetClientSide();

        /// <summary>
        /// Timespan to wait before requests to CAIService times out
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> CAIServiceTimeout = DBAppSettingFactory.New(nameof(CAIServiceTimeout))
            .AndDefaultValue(TimeSpan.FromMinutes(2))
            .WithDescription("Timespan to wait before requests to CAIService times out.")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.CAI)
            .SetClientSide();

        /// <summary>
        /// The default 0.25 seconds is 250 ms between polls. Set against the two-minute
        /// CAIServiceTimeout default, that is 120 / 0.25 = 480 intervals within one timeout period.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> CAIPollingInterval = DBAppSettingFactory.New(nameof(CAIPollingInterval))
            .AndDefaultValue(TimeSpan.FromSeconds(0.25))
            .WithDescription("Timespan to wait between polling for an active answer from the CAI service.")
            .RestrictedAs(DBAppSettingPrivileges.PrivaViaSetter)
            .Grouped(DBAppSettingGroupEnum.CAI)
            .SetClientSide();
    }
}
