/*
 * Exposes formatted output through a read-only, covariant Content property.
 */
namespace WelnoNix.Core.Entities.Interfaces.Presenter;

public interface IPresenter<out FormatDataType>
{
    FormatDataType Content { get; }
}
