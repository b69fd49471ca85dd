/*
 * Declares a batch service class whose only constructor does nothing.
 */
using System;
using PageSenseSDK.Constants;

namespace PageSenseSDK.EventHandler
{
    public class EventBatchService
    {
        public EventBatchService()
        {
        }
    }
}
