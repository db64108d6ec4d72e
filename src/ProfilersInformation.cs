/*
 * Holds the Type objects of three adapter classes, not instances of them.
 */
using System;
using Microsoft.VisualStudio.TestTools.TestAdapter;

namespace AQtime.VSI.Tests
{
    /// list of derived adapters on AQtimeTestAdapter base class.   
    static class ProfilersInformation
    {
        internal static readonly System.Type[] Adapters = new System.Type[] {  
															typeof(PlatformComplianceTestAdapter), 
															typeof(AllocationTestAdapter),
															typeof(ResourceTestAdapter)
		 };
    }
}
