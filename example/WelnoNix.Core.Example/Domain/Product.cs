/*
 * Holds the product entity, which gets its tenant and audit members from AuditableTenantEntity,
 * the flat ProductDto sent to clients, and the ProductCreated event carrying an id and a name.
 */
using WelnoNix.Core.Entities.Abstractions;
using WelnoNix.Core.Entities.Interfaces.Events;

namespace WelnoNix.Core.Example.Domain;

public class Product : AuditableTenantEntity
{
    public string Name { get; set; } = "";
    public decimal Price { get; set; }
    public string Category { get; set; } = "";
}

public class ProductDto
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public decimal Price { get; set; }
    public string Category { get; set; } = "";
    public string TenantId { get; set; } = "";
    public string CreatedBy { get; set; } = "";
    public DateTime CreatedAt { get; set; }
}

public record ProductCreated(string ProductId, string Name) : IDomainEvent;
