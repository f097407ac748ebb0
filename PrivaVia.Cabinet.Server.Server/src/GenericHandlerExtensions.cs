/*
 * Runs a database action and turns a duplicate-key SQL error into UpdatedByAnotherUserException,
 * logging the original exception at debug level.
 */
using System;
using System.Data.SqlClient;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using log4net;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class GenericHandlerExtensions
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(GenericHandlerExtensions));

        /// <summary>
        /// The handler argument only provides the extension syntax and T. Because the check sits in
        /// a when filter, other SqlExceptions propagate unchanged without entering the catch.
        /// </summary>
        public static void ConvertDuplicateKeyViolation<T>(this GenericHandler<T> handler, Action a) where T : new()
        {
            try
            {
                a.Invoke();
            }
            catch (SqlException ex) when (DBHandler.IsViolationOfAnyDuplicateConstraint(ex, true))
            {
                logger.Debug("Duplicate key exception - converting to UpdatedByAnotherUserException", ex);
                throw new UpdatedByAnotherUserException();
            }
        }

        /// <summary>
        /// Same conversion for a call that returns a value of type R.
        /// </summary>
        public static R ConvertDuplicateKeyViolation<R, T>(this GenericHandler<T> handler, Func<R> func) where T : new()
        {
            try
            {
                return func();
            }
            catch (SqlException ex) when (DBHandler.IsViolationOfAnyDuplicateConstraint(ex, true))
            {
                logger.Debug("Duplicate key exception - converting to UpdatedByAnotherUserException", ex);
                throw new UpdatedByAnotherUserException();
            }
        }
    }
}
