/*
 * Declares an organization unit data type that carries no members.
 */
namespace Ralvavik.Belnetix.OrganizationUnits.Dto
{
    public class OrganizationUnitDto
    {
    }
}
