/*
 * CRUD contract over three DTO types: create and update take their own input DTOs, while every
 * read returns TReadDto. Records are addressed by string ID, and reads come as one item, a
 * paginated page built from query parameters, or a sequence filtered by a predicate on the read
 * DTO.
 */
using WelnoNix.Core.Entities.Paginations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace WelnoNix.Core.Entities.Interfaces.Controllers;

public interface IControllerSignature<TCreateDto, TUpdateDto, TReadDto>
{
    Task<TReadDto> CreateAsync(TCreateDto create, CancellationToken cancellation = default);
    Task<TReadDto> UpdateAsync(string id, TUpdateDto update, CancellationToken cancellation = default);
    Task<bool> DeleteAsync(string id, CancellationToken cancellation = default);
    Task<TReadDto> GetAsync(string id, CancellationToken cancellation = default);
    Task<PaginatedList<TReadDto>> GetAsync(PaginationFromQuery paginationFromQuery, CancellationToken cancellation = default);
    Task<IEnumerable<TReadDto>> GetAsync(Expression<Func<TReadDto, bool>> predicate, CancellationToken cancellation = default);
}
