// Stand-in for the backend's database: everything in memory, seeded from seed.json. Each area
// adds its own lists in a partial class of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace StandIn.Server
{
    public partial class Store
    {
        public SemaphoreSlim Lock { get; } = new SemaphoreSlim(1, 1);

        public List<Tenant> Tenants { get; set; } = new List<Tenant>();

        public List<User> Users { get; set; } = new List<User>();

        public List<Group> Groups { get; set; } = new List<Group>();

        /// <summary>Permission names granted to each role.</summary>
        public Dictionary<string, List<string>> Roles { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>Settings every school starts with; a school's own values override them.</summary>
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();

        /// <summary>Feature name to value ("true" or "false").</summary>
        public Dictionary<string, string> Features { get; set; } = new Dictionary<string, string>();

        /// <summary>Localized texts by key; a key without one is shown as it is.</summary>
        public Dictionary<string, string> Texts { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, StoredFile> Files { get; } = new Dictionary<string, StoredFile>();

        /// <summary>Access token to user id.</summary>
        public Dictionary<string, long> Tokens { get; } = new Dictionary<string, long>();

        /// <summary>Mails the server would send, newest last, so a run can read them.</summary>
        public List<Mail> Mails { get; } = new List<Mail>();

        private long _lastId = 1000;

        public long NextId()
        {
            return ++_lastId;
        }

        public static Store Load(string path = null)
        {
            path = path ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            return JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
        }

        public string Setting(int? tenantId, string name)
        {
            var tenant = Tenants.FirstOrDefault(t => t.Id == tenantId);
            if (tenant != null && tenant.Settings.TryGetValue(name, out var value))
            {
                return value;
            }

            return Settings.TryGetValue(name, out value) ? value : null;
        }

        public void SendMail(string to, string subject, string body)
        {
            Mails.Add(new Mail { To = to, Subject = subject, Body = body });
            Console.WriteLine("[mail] to " + to + ": " + subject + Environment.NewLine + body);
        }
    }

    public class StoredFile
    {
        public string Name { get; set; }

        public string ContentType { get; set; }

        public byte[] Bytes { get; set; }
    }

    public class Mail
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }
    }

    public partial class Tenant
    {
        public int Id { get; set; }

        public string TenancyName { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; } = true;

        public string Edition { get; set; } = "Standard";

        public Ralvavik.Belnetix.CustomerSettings.TenantContactInformationDto Contact { get; set; }

        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
    }

    public partial class User
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public string UserName { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string LastNamePrefix { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public string Password { get; set; }

        public List<string> Roles { get; set; } = new List<string>();

        public bool ShouldChangePasswordOnNextLogin { get; set; }

        /// <summary>Pending, Accepted, Declined or NoSelfRegistration for a self-registered carer.</summary>
        public string RegistrationStatus { get; set; }

        public string RegistrationDeclinedGroupName { get; set; }

        public string PasswordResetCode { get; set; }

        public string EmailConfirmationCode { get; set; }

        public bool IsEmailConfirmed { get; set; } = true;

        /// <summary>Id of the profile picture among the stored files; none means the default picture.</summary>
        public string ProfilePictureId { get; set; }

        public string FullName => Name + " " + Surname;

        public bool IsStaff => Roles.Contains("Admin") || Roles.Contains("Teacher");

        public bool IsAdmin => Roles.Contains("Admin");
    }

    public partial class Group
    {
        public long Id { get; set; }

        public int TenantId { get; set; }

        public string Name { get; set; }

        /// <summary>Members by user id and their role in the group (Teacher, Carer, Pupil, GroupAdmin).</summary>
        public Dictionary<long, string> Members { get; set; } = new Dictionary<long, string>();
    }
}
