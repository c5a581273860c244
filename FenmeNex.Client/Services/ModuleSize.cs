/*
 * Three module size levels, declared in order: Compact, Medium, Large.
 */
namespace FenmeNex.Client.Services;

public enum ModuleSize
{
    Compact,
    Medium,
    Large
}
