/*
 * Value type mirroring a problem-details payload: status, type, title, detail and per-field error
 * lists.
 */
namespace WelnoNix.Core.Entities.Exceptions.ValueObjects;

public record struct Problem(int Status, string Type, string Title, string Detail, Dictionary<string, List<string>> InvalidParams);
