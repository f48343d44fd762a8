namespace ZalriTra.Kamui.Sayaka.Models
{
    public interface ISetupManager
    {
        /// <summary>
        /// The changeover needed on the resource between the two activities, or null for none.
        /// </summary>
        ISetupActivity GetSetup(IActivity preceding, IActivity succeeding, IResource resource);
    }
}
