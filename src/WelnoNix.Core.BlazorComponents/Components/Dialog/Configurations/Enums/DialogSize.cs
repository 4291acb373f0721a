/*
 * Dialog size options, from Small up to ExtraLarge.
 */
namespace WelnoNix.Core.BlazorComponents.Components.Dialog.Configurations.Enums;

public enum DialogSize
{
    Small,
    Regular,
    Large,
    ExtraLarge
}
