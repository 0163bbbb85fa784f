/*
 * Contracts for importing from Klasbord. They cover groups and users matched to existing records
 * by source key, the request naming the groups to read, the users that reading returns, and the
 * final input carrying the chosen groups and users.
 */
using System.Collections.Generic;

namespace Ralvavik.Belnetix.Import
{
    public class ImportGroupDto
    {
        public string Name { get; set; }

        public string SourceKey { get; set; }

        /// <summary>
        /// Each row holds both the match flag and NewGroup with a nullable ExistingGroupId, so it
        /// can say either to create a group or which group it maps to.
        /// </summary>
        public bool IsMatchedBySourceKey { get; set; }

        public bool NewGroup { get; set; }

        public long? ExistingGroupId { get; set; }
    }

    public class ImportUserDto
    {
        public string FullName { get; set; }

        public string SourceKey { get; set; }

        public bool IsMatchedBySourceKey { get; set; }

        public bool NewUser { get; set; }

        public long? ExistingUserId { get; set; }
    }

    public class ImportFromKlasbordDto
    {
        /// <summary>
        /// Source keys of the groups to read.
        /// </summary>
        public List<string> Groups { get; set; }

        public bool ImportPosts { get; set; }
    }

    public class ImportFromKlasbordOutputDto
    {
        public List<ImportUserDto> ImportUsers { get; set; }
    }

    /// <summary>
    /// Sends the group and user rows back together with the ImportPosts choice.
    /// </summary>
    public class ImportFromKlasbordInputDto
    {
        public List<ImportGroupDto> ImportGroups { get; set; }

        public List<ImportUserDto> ImportUsers { get; set; }

        public bool ImportPosts { get; set; }
    }
}
