/*
 * Fixed value sets for gender and the eight ABO/Rh blood groups.
 */
namespace BelbeTro.Academics.Domain;

public enum Gender
{
    Male,
    Female,
    Other
}

public enum BloodGroup
{
    APositive,
    ANegative,
    BPositive,
    BNegative,
    ABPositive,
    ABNegative,
    OPositive,
    ONegative
}
