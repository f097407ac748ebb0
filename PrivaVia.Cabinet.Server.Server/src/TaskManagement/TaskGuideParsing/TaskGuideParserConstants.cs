/*
 * Task guide parsing constants: schema namespaces for guides, forms and scripts, plus the issuer
 * and audience values for self-service authorization tokens. Because they are consts, their values
 * are copied into compiled callers, so a change needs those callers rebuilt.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing
{
    public static class TaskGuideParserConstants
    {
        #region INSTANCE MEMBERS
        public const string GuideSchemaNamespace = @"http://privavia.com/taskguide/guide/schema/2011/07/01";
        public const string FormsSchemaNamespace = @"http://privavia.com/taskguide/forms/schema/2011/07/01";
        public const string ScriptsSchemaNamespace = @"http://privavia.com/taskguide/scripts/schema/2015/07/01";
        public const string SelfServiceAuthorizationTokenIssuer = @"http://privavia.com/taskguide/self-service/";
        public const string SelfServiceAuthorizationTokenAudience = @"http://privavia.com/self-service/";
        #endregion
    }
}
