namespace Ralvavik.Belnetix.Onboarding.Dto
{
    /// <summary>
    /// The app names the three choices in two ways; each alias is the same choice.
    /// </summary>
    public enum OnboardingDirectAccessEnum
    {
        WithSchoolDomain,
        WithoutSchoolDomain,
        OnlyWithAssessment,
        Allowed = WithSchoolDomain,
        Assessment = OnlyWithAssessment,
        Reject = WithoutSchoolDomain
    }

    /// <summary>
    /// The app names the three choices in two ways; each alias is the same choice.
    /// </summary>
    public enum OnboardingCreateGroupEnum
    {
        FreePeerGroups,
        OnlyWithAssessment,
        AdminGroupsOnly,
        Allowed = FreePeerGroups,
        Assessment = OnlyWithAssessment,
        Reject = AdminGroupsOnly
    }
}
