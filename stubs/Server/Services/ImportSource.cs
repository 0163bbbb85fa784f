// Stand-in for the old system the import wizard reads from: its accounts, with their groups,
// users and posts.
using System;
using System.Collections.Generic;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<ImportSourceAccount> ImportSourceAccounts { get; set; } = new List<ImportSourceAccount>();

        /// <summary>User id to the old-system account they signed in to in the import wizard.</summary>
        public Dictionary<long, ImportSourceAccount> ImportSignIns { get; } = new Dictionary<long, ImportSourceAccount>();
    }

    public class ImportSourceAccount
    {
        public string EmailAddress { get; set; }

        public string Password { get; set; }

        public List<ImportSourceGroup> Groups { get; set; } = new List<ImportSourceGroup>();
    }

    public class ImportSourceGroup
    {
        public string SourceKey { get; set; }

        public string Name { get; set; }

        public List<ImportSourceUser> Users { get; set; } = new List<ImportSourceUser>();

        public List<ImportSourcePost> Posts { get; set; } = new List<ImportSourcePost>();
    }

    public class ImportSourceUser
    {
        public string SourceKey { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>Teacher, Carer or Pupil.</summary>
        public string Role { get; set; }

        /// <summary>Source keys of a carer's children.</summary>
        public List<string> ChildKeys { get; set; } = new List<string>();

        public string FullName => Name + " " + Surname;
    }

    public class ImportSourcePost
    {
        public string AuthorKey { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
