/*
 * Stores XAML content keyed by task guide and MD5 value through a generic mapped handler. The
 * entity constructor requires a non-empty MD5, content and guide key. The handler reads by id or
 * by guide key and MD5, and inserts new rows, returning their generated id. The parameterless
 * handler constructor resolves the current user from the service container.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;
using log4net;
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideXaml")]
    public class Xaml
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public string Md5 { get; protected set; }
        public string Content { get; protected set; }
        public string GuideKey { get; protected set; }
        public XamlType Type { get; protected set; }

        public Xaml() { }

        /// <summary>
        /// Condition.Requires throws on a null or empty value, so this constructor never builds a
        /// record missing its MD5, content or guide key; the type is not checked.
        /// </summary>
        public Xaml(string md5, string content, string taskGuideKey, XamlType type)
        {
            Condition.Requires(md5, nameof(md5)).IsNotNullOrEmpty();
            Condition.Requires(content, nameof(content)).IsNotNullOrEmpty();
            Condition.Requires(taskGuideKey, nameof(taskGuideKey)).IsNotNullOrEmpty();

            Md5 = md5;
            Content = content;
            GuideKey = taskGuideKey;
            Type = type;
        }
    }

    public class XamlHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(XamlHandler));
        protected EsdhUserInfo CurrentUser { get; set; }
        protected GenericHandler<Xaml> Handler { get; set; }

        public XamlHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo) { }

        public XamlHandler(EsdhUserInfo currentUser)
        {
            CurrentUser = currentUser;
            Handler = new GenericHandler<Xaml>();
        }

        public Xaml Get(long xamlId)
        {
            return Handler.Get(xamlId);
        }

        public Xaml GetFromGuideKeyAndMd5(string guideKey, string md5)
        {
            // Content is not compared, so when several rows share a guide key and MD5 the first
            // one returned wins, and no match gives null.
            var xaml = Handler.Read("GuideKey = @guideKey and Md5 = @md5", new { guideKey, md5 })
                              .FirstOrDefault();

            return xaml;
        }

        public long Create(Xaml xaml)
        {
            Condition.Requires(xaml, nameof(xaml)).IsNotNull();
            // A null argument throws before any database call, and the handler's result is cast to
            // long as the new row's id.
            return (long)Handler.Create(xaml);
        }
    }
}
