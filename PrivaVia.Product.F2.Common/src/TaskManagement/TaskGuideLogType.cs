/*
 * Kinds of task guide log entries, from actions and completion changes to web pushes, errors,
 * special transitions and business processes.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum TaskGuideLogType
    {
        Action, Complete, UnComplete, Execute, Save, Webpush, AsyncWebpush, DeleteReplyKey,
        WebPushAction, Error, SpecialTransition, BusinessProcess
    }
}
