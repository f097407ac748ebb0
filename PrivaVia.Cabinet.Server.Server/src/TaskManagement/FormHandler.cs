/*
 * Stores and retrieves task guide Form rows through a GenericHandler<Form>, with lookups by task
 * guide id and by form key. The parameterless constructor takes the current user from the
 * container; the other constructor takes it from the caller.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class FormHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(FormHandler));

        protected EsdhUserInfo CurrentUser { get; set; }

        protected GenericHandler<Form> Handler { get; set; }

        public FormHandler(EsdhUserInfo currentUser)
        {
            this.CurrentUser = currentUser;
            this.Handler = new GenericHandler<Form>();
        }

        public FormHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        /// <summary>
        /// Throws through CuttingEdge.Conditions when form is null or its TaskGuide_Id is not
        /// positive. Otherwise it returns the id from the generic handler, cast to long.
        /// </summary>
        public long Create(Form form)
        {
            Condition.Requires(form, nameof(form)).IsNotNull();

            Condition.Requires(form.TaskGuide_Id, "form.TaskGuide_Id").IsGreaterThan(0);

            return (long)this.Handler.Create(form);
        }

        public List<Form> GetFormsForTaskGuide(long guideId)
        {
            var result =
                this.Handler.Read("TaskGuide_Id = @guideId", new { guideId });

            return result;
        }

        public Form? GetFormForFormKey(long guideId, string formKey)
        {
            // Parameter names are built with nameof, so they always match the anonymous object's
            // properties. The result is the first matching form, or null if none matches.
            return this.Handler
                .Read($"TaskGuide_Id = @{nameof(guideId)} and {nameof(Form.FormKey)} = @{nameof(formKey)}", new { guideId, formKey })
                .FirstOrDefault();
        }

        public Form Get(long id)
        {
            var result = this.Handler.Get<long>(id);
            return result;
        }

        public void Delete(Form form)
        {
            this.Handler.Delete(form);
        }

        public void Update(Form form)
        {
            this.Handler.Update(form);
        }
    }
}
