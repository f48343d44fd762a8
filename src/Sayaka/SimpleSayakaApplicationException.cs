/*
 * Translates internal scheduling exceptions into the public exception types. For activity-level
 * errors it finds the wrapper that is the same object as the one the exception names. It reports
 * that wrapper's base activity and, for a missing skill master, the base resource of the
 * requirement's resource, passing the original exception as the inner exception. License errors
 * are mapped without any activity. An exception of any other type leaves the method without a
 * throw, so the caller has to handle it.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriTra.Kamui.Exceptions;
using ZalriTra.Kamui.Sayaka.Exceptions;

namespace ZalriTra.Kamui.Simple.Sayaka
{
    public static class SimpleSayakaApplicationException
    {
        internal static void HandleKamuiException(KamuiException kamuiException, IEnumerable<SimpleSayakaActivity> kamuiActivities, IEnumerable<SimpleSayakaResource> kamuiResources)
        {
            if (kamuiException is SimpleMultipleWorkContentsRequirementsException)
            {
                var multipleWorkContentsRequirementsException = kamuiException as SimpleMultipleWorkContentsRequirementsException;
                // Matching is by reference, so the exception must carry the very wrapper object
                // that appears in kamuiActivities.
                var activity = kamuiActivities.FirstOrDefault(sayakaActivity => sayakaActivity == multipleWorkContentsRequirementsException.Activity);
                throw new MultipleWorkContentsRequirementsFoundException(activity.BaseActivity, kamuiException.Message, kamuiException);
            }
            if (kamuiException is SimpleSkillMasterNotFoundException)
            {
                var skillMasterNotFoundException = kamuiException as SimpleSkillMasterNotFoundException;
                var activity = kamuiActivities.FirstOrDefault(sayakaActivity => sayakaActivity == skillMasterNotFoundException.Activity);
                // The resource is found through the requirement the exception carries, again by
                // reference among the wrapped resources.
                var resource = kamuiResources.FirstOrDefault(sayakaResource => sayakaResource == skillMasterNotFoundException.Requirement.Resource);
                throw new SkillMasterNotExistsException(activity.BaseActivity, resource.BaseResource, kamuiException.Message, kamuiException);
            }
            if (kamuiException is SimpleSkillAndWorkContentsRequirementsException)
            {
                var skillAndWorkContentsRequirementsException = kamuiException as SimpleSkillAndWorkContentsRequirementsException;
                var activity = kamuiActivities.FirstOrDefault(sayakaActivity => sayakaActivity == skillAndWorkContentsRequirementsException.Activity);
                throw new SkillAndWorkContentsRequirementsFoundException(activity.BaseActivity, kamuiException.Message, kamuiException);
            }
            if (kamuiException is SimpleWorkContentsAndTotalRequirementException)
            {
                var workContentsAndTotalRequirementException = kamuiException as SimpleWorkContentsAndTotalRequirementException;
                var activity = kamuiActivities.FirstOrDefault(sayakaActivity => sayakaActivity == workContentsAndTotalRequirementException.Activity);
                throw new WorkContentsAndTotalRequirementFoundException(activity.BaseActivity, kamuiException.Message, kamuiException);
            }
            if (kamuiException is SimpleWorkContentsAndSplitException)
            {
                var workContentsAndSplitException = kamuiException as SimpleWorkContentsAndSplitException;
                var activity = kamuiActivities.FirstOrDefault(sayakaActivity => sayakaActivity == workContentsAndSplitException.Activity);
                throw new WorkContentsAndSplitFoundException(activity.BaseActivity, kamuiException.Message, kamuiException);
            }
            // License failures carry only the message and the inner exception.
            if (kamuiException is LicenseException)
            {
                throw new LicenseNotFoundException(kamuiException.Message, kamuiException);
            }
            if (kamuiException is LicenseOptionException)
            {
                throw new LicenseOptionNotFoundException(kamuiException.Message, kamuiException);
            }
        }
    }
}
