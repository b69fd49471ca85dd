/*
 * Declares a class implementing IPageSenseEventHandler, with only an empty constructor.
 */
using System;


namespace PageSenseSDK.EventHandler
{
    public class PageSenseEventHandler: IPageSenseEventHandler
    {
        public PageSenseEventHandler()
        {

        }
    }
}
