using System;
using ZalriTra.Kamui.Sayaka.Models;

namespace ZalriTra.Kamui.Tests.Models
{
    internal class SetupManager : ISetupManager
    {
        public Func<IActivity, IActivity, IResource, ISetupActivity> Changeover { get; set; }
        /// <summary>
        /// Changeover must be set before the scheduler calls this; a null result from it means no
        /// changeover.
        /// </summary>
        public ISetupActivity GetSetup(IActivity preceding, IActivity succeeding, IResource resource) => Changeover(preceding, succeeding, resource);
    }
}
