/*
 * Internal contract that returns property values as a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Management;
namespace renravik.Wmi
{
    internal interface IWMI
    {
        IList<String> GetPropertyValues();
    }
}
