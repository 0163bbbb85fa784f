// Stand-in for the backend: the user configuration (texts, permissions, settings, features and
// the custom values the app reads).
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Server
{
    public static class UserConfiguration
    {
        public static object Get(Store store, Session session)
        {
            var user = session.User;
            var granted = user == null
                ? new List<string>()
                : user.Roles.SelectMany(r => store.Roles.TryGetValue(r, out var permissions) ? permissions : new List<string>()).Distinct().ToList();
            var settings = new Dictionary<string, string>(store.Settings);
            foreach (var pair in store.Tenants.FirstOrDefault(t => t.Id == session.TenantId)?.Settings ?? new Dictionary<string, string>())
            {
                settings[pair.Key] = pair.Value;
            }

            var custom = new Dictionary<string, object>();
            if (user != null)
            {
                var groups = store.Groups.Where(g => g.Members.ContainsKey(user.Id)).ToList();
                custom["IsAdmin"] = user.IsAdmin;
                custom["IsStaff"] = user.IsStaff;
                custom["IsGroupAdmin"] = groups.Any(g => g.Members[user.Id] == "GroupAdmin");
                custom["IsMemberOfAGroup"] = groups.Any();
                custom["AllowCreateGroup"] = store.Setting(session.TenantId, CustomerSettingsAppService.CreateGroupSetting) != ((int)Ralvavik.Belnetix.Onboarding.Dto.OnboardingCreateGroupEnum.AdminGroupsOnly).ToString();
                if (user.RegistrationStatus != null)
                {
                    custom["RegistrationStatus"] = user.RegistrationStatus;
                }

                if (user.RegistrationDeclinedGroupName != null)
                {
                    custom["RegistrationDeclinedGroupName"] = user.RegistrationDeclinedGroupName;
                }
            }

            return new
            {
                localization = new { values = new Dictionary<string, Dictionary<string, string>> { { "Belnetix", store.Texts } } },
                auth = new
                {
                    allPermissions = store.Roles.Values.SelectMany(p => p).Distinct().ToDictionary(p => p, p => "true"),
                    grantedPermissions = granted.ToDictionary(p => p, p => "true")
                },
                setting = new { values = settings },
                features = new { allFeatures = store.Features.ToDictionary(f => f.Key, f => new { value = f.Value }) },
                custom
            };
        }
    }
}
