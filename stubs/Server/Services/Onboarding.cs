// Stand-in for the backend: organizations that may start a school in the app, and invitation links.
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<Organization> Organizations { get; set; } = new List<Organization>();

        public List<Invitation> Invitations { get; set; } = new List<Invitation>();
    }

    /// <summary>A school (0), integral child centre (1), daycare (2) or other (3) organization.</summary>
    public class Organization
    {
        /// <summary>The organization's official code (school or daycare register number).</summary>
        public string Id { get; set; }

        public int Type { get; set; }

        public string Name { get; set; }

        public string City { get; set; }

        public bool IsMooClient { get; set; }

        /// <summary>The school in the app this organization became; none yet means it can start one.</summary>
        public int? TenantId { get; set; }

        public static Organization Find(Store store, string id, int type)
        {
            return store.Organizations.FirstOrDefault(o => o.Id == id && o.Type == type);
        }
    }

    /// <summary>An invitation to register as a carer at a school, optionally into a group.</summary>
    public class Invitation
    {
        /// <summary>30 capital letters, the code in the invitation link.</summary>
        public string Code { get; set; }

        public int TenantId { get; set; }

        public long? GroupId { get; set; }

        public long? UsedByUserId { get; set; }
    }
}
