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
        Assessment = WithoutSchoolDomain,
        Reject = OnlyWithAssessment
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
