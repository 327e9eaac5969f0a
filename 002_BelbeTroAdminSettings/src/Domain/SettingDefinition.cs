/*
 * Declares an immutable record pairing a setting's key with its value-type name, compared by
 * value.
 */
using System.Text.Json.Nodes;

namespace BelbeTro.AdminSettings.Domain
{
    public sealed record SettingDefinition(
    string SettingKey,
    string ValueType
    );
}
