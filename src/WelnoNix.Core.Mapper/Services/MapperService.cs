using WelnoNix.Core.Mapper.Compiler; 
// MapperCompiler

namespace WelnoNix.Core.Mapper.Services;

using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Mapper.Interfaces;
using WelnoNix.Core.Mapper.Utils;

/// <summary>
/// Caches one compiled mapper per (source, destination) type pair. It also stores scoped converters
/// keyed by type pair and property path, e.g. (Person, PersonDto, "Name").
/// </summary>
public class MapperService : IMapperService
{
    /// <summary>
    /// Shared by Map and GetOrCompileMapper. Both store the delegate from MapperCompiler.Compile,
    /// so the cast in Map holds whichever of them filled the entry.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, Type), Delegate> _mapCache = new();

    private readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, Type), Delegate>
        _globalConverters = new();

    private readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, Type), Delegate>
        _mapToExistingCache = new();

    private readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, Type, string), (LambdaExpression, Delegate)>
        _scopedConverters = new();

    private readonly System.Collections.Concurrent.ConcurrentDictionary<(Type, Type, string), (LambdaExpression, Delegate)>
        _scopedReverseConverters = new();

    public (LambdaExpression? lambda, Delegate? del) TryGetScopedConverter(Type srcType, Type dstType,
        string destPropKey)
    {
        if (_scopedConverters.TryGetValue((srcType, dstType, destPropKey), out var converter))
        {
            return (converter.Item1, converter.Item2);
        }

        return (null, null);
    }
    public (LambdaExpression? lambda, Delegate? del) TryGetScopedReverseConverter(Type srcType, Type dstType,
        string srcPropKey)
    {
        if (_scopedReverseConverters.TryGetValue((srcType, dstType, srcPropKey), out var converter))
        {
            
            return (converter.Item1, converter.Item2);
        }

        return (null, null);
    }
    // Usar AsyncLocal para estado por contexto de llamada
    // Profundidad de mapeo rastreada de forma segura para asíncrono
    private static readonly System.Threading.AsyncLocal<int> _mappingDepth = new();
    /// <summary>
    /// Bounds nested Map calls within one async flow.
    /// </summary>
    private const int MaxMappingDepth = 10;

    // Conjunto de mapeos actualmente en compilación; cada compilación anidada usa su propia copia, nunca se modifica uno compartido
    private static readonly System.Threading.AsyncLocal<HashSet<(Type Src, Type Dst)>?> _compilingNow = new();

    // Cachear delegados para crear objetos nulos para mejor rendimiento
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<(Type Src, Type Dst), Delegate>
        _nullMapperDelegates = new();

    public TDestination? Map<TSource, TDestination>(TSource? source)
        where TSource : class
        where TDestination : class, new()
    {
        if (source == null) return null;

        // TDestination is constrained to class, so the value-type test never passes and every call
        // at depth 10 or more returns null.
        var currentDepth = _mappingDepth.Value;
        // Pero si la propiedad destino es un valor (por ejemplo: Duration), el algoritmo debe continuar
        if (currentDepth >= MaxMappingDepth && !typeof(TDestination).IsValueType)
        {
            // Si se excede la profundidad, retornar null o una instancia nueva, según la estrategia de mapeo
            return null;
        }

        // Incrementar de forma segura para asíncrono
        _mappingDepth.Value = currentDepth + 1;

        try
        {
            var sourceType = typeof(TSource);
            var destinationType = typeof(TDestination);

            // Handle collection mapping specially
            if (TypeUtils.IsCollection(sourceType) && TypeUtils.IsCollection(destinationType))
            {
                // Collections are mapped element by element. If either element type is unknown,
                // the pair falls through to the compiled mapper.
                var sourceElementType = TypeUtils.GetElementType(sourceType);
                var destElementType = TypeUtils.GetElementType(destinationType);

                if (sourceElementType != null && destElementType != null)
                {
                    return MapCollection<TSource, TDestination>(source, sourceElementType, destElementType);
                }
            }

            // GetOrAdd can run the factory more than once under concurrency, but only one result
            // is kept.
            var compiled = (Func<TSource, TDestination>)_mapCache.GetOrAdd((typeof(TSource), typeof(TDestination)),
                _ => MapperCompiler.Compile<TSource, TDestination>(this));
            return compiled(source);
        }
        finally
        {
            // The depth is restored even when mapping throws, so a failure does not leave the flow
            // counted one level deeper.
            _mappingDepth.Value = currentDepth;
        }
    }

    /// <summary>
    /// Copies only same-named, readable and writable properties; scoped converters and flattening
    /// are not applied here. A null existing object falls back to creating a new one.
    /// </summary>
    public TDestination? Map<TSource, TDestination>(TSource? source, TDestination existing)
        where TSource : class
        where TDestination : class, new()
    {
        if (source == null) return null;
        if (existing == null) return Map<TSource, TDestination>(source);

        var mapToExisting =
            (Action<TSource, TDestination>)_mapToExistingCache.GetOrAdd((typeof(TSource), typeof(TDestination)),
                _ => CreateMapToExistingDelegate<TSource, TDestination>());
        mapToExisting(source, existing);
        return existing;
    }

    /// <summary>
    /// Maps without using the mapper cache (collections are mapped without expression trees)
    /// </summary>
    public TDestination? MapWithOutCache<TSource, TDestination>(TSource? source)
        where TSource : class
        where TDestination : class, new()
    {
        // Compiles on every call and does not track mapping depth. Element mappers for collections
        // still come from the shared cache.
        if (source == null) return null;

        var sourceType = typeof(TSource);
        var destinationType = typeof(TDestination);

        // Handle collection mapping specially (doesn't use expression trees)
        if (TypeUtils.IsCollection(sourceType) && TypeUtils.IsCollection(destinationType))
        {
            var sourceElementType = TypeUtils.GetElementType(sourceType);
            var destElementType = TypeUtils.GetElementType(destinationType);

            if (sourceElementType != null && destElementType != null)
            {
                return MapCollection<TSource, TDestination>(source, sourceElementType, destElementType);
            }
        }

        // For all other cases, use the expression tree compiler
        var compiled = MapperCompiler.Compile<TSource, TDestination>(this);
        return compiled(source);
    }

    public TDestination? Map<TSource, TDestination>(TSource? source,
        Func<TSource, TDestination?> resolveExisting)
        where TSource : class
        where TDestination : class, new()
    {
        if (source == null) return null;

        // A null resolver, or one that returns null, leads to a new destination instance.
        var existing = resolveExisting != null ? resolveExisting(source) : default;
        return Map<TSource, TDestination>(source, existing);
    }

    /// <summary>
    /// Runs synchronously, and ct is not observed.
    /// </summary>
    public Task<TDestination?> MapAsync<TSource, TDestination>(TSource? source,
        CancellationToken ct = default)
        where TSource : class
        where TDestination : class, new()
    {
        // Para mapeos simples, no es necesario async, pero mantenemos la interfaz
        return Task.FromResult(Map<TSource, TDestination>(source));
    }

    public async Task<TDestination?> MapToExistingAsync<TSource, TDestination>(TSource? source,
        Func<TSource, CancellationToken, Task<TDestination?>> resolveExistingAsync, CancellationToken ct = default)
        where TSource : class
        where TDestination : class, new()
    {
        if (source == null) return null;

        var existing = resolveExistingAsync != null ? await resolveExistingAsync(source, ct).ConfigureAwait(false) : null;
        return Map<TSource, TDestination>(source, existing);
    }

    /// <summary>
    /// The list itself is returned when TDestination accepts it, e.g. IEnumerable&lt;T&gt;,
    /// IList&lt;T&gt; or IReadOnlyList&lt;T&gt;. IQueryable&lt;T&gt; gets AsQueryable. Anything
    /// else is built with a constructor taking the list, e.g. HashSet&lt;T&gt;.
    /// </summary>
    private TDestination? MapCollection<TSource, TDestination>(TSource source, Type srcElem, Type dstElem)
        where TSource : class
        where TDestination : class, new()
    {
        var elementMapper = GetOrCompileMapper(srcElem, dstElem);

        // Usar System.Linq.Enumerable.Select
        var selectMethod = typeof(System.Linq.Enumerable).GetMethods()
            .First(m => m.Name == "Select" && m.GetParameters().Length == 2)
            .MakeGenericMethod(srcElem, dstElem);

        var toListMethod = typeof(System.Linq.Enumerable).GetMethod("ToList")!.MakeGenericMethod(dstElem);

        var mappedEnumerable = selectMethod.Invoke(null, [source, elementMapper]);
        var resultList = toListMethod.Invoke(null, [mappedEnumerable]);

        // Si el destino es IEnumerable<T> o similar, devolver como lista
        if (typeof(TDestination).IsAssignableFrom(resultList!.GetType()))
        {
            return (TDestination)resultList;
        }

        // Si el destino es IQueryable<T>, convertir a IQueryable<T> usando AsQueryable()
        if (typeof(TDestination).IsGenericType &&
            typeof(TDestination).GetGenericTypeDefinition() == typeof(IQueryable<>))
        {
            var asQueryableMethod = typeof(System.Linq.Queryable).GetMethod("AsQueryable", [
                typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(dstElem)
            ])!.MakeGenericMethod(dstElem);
            var queryable = asQueryableMethod.Invoke(null, [resultList]);
            return (TDestination)queryable!;
        }

        // Throws MissingMethodException when no such constructor exists.
        return (TDestination)Activator.CreateInstance(typeof(TDestination), resultList)!;
    }


    /// <summary>
    /// Registering the same type pair again replaces the earlier converter.
    /// </summary>
    public void RegisterConverter<TFrom, TTo>(Func<TFrom, TTo> converter)
    {
        _globalConverters[(typeof(TFrom), typeof(TTo))] = converter;
    }

    public void RegisterScopedConverter<TSource, TDestination, TSourceProp, TDestProp>(
        Expression<Func<TSource, TSourceProp>> sourceProp,
        Expression<Func<TDestination, TDestProp>> destProp,
        Func<TSourceProp, TDestProp> converter)
    {
        // Extract property path from destProp expression
        var propName = TypeUtils.GetPropertyPath(destProp.Body); // "Address.City" o "Name"
        // The last registration for a type pair and destination path wins.
        _scopedConverters[(typeof(TSource), typeof(TDestination), propName)] = (sourceProp, converter);
    }

    public void RegisterScopedConverterReverse<TSource, TDestination, TSourceProp, TDestProp>(
        Expression<Func<TSource, TSourceProp>> sourceProp,
        Expression<Func<TDestination, TDestProp>> destProp,
        Func<TDestProp, TSourceProp> reverseConverter)
    {
        // Extraer nombre(s) de propiedad
        var srcProp = TypeUtils.GetPropertyPath(sourceProp.Body); // "Address.City" o "Name"

        // Stored under the swapped type pair and the source path, with the destination selector as
        // the lambda. Compiling TDestination to TSource then finds it by the name of the property
        // it writes. E.g. Person.Name to PersonDto.FullName gives key (PersonDto, Person, "Name"),
        // which reads FullName.
        _scopedReverseConverters[(typeof(TDestination), typeof(TSource), srcProp)] = (destProp, reverseConverter);
    }

    internal Delegate? TryGetGlobalConverter(Type from, Type to)
    {
        return _globalConverters.TryGetValue((from, to), out var conv) ? conv : null;
    }

    /// <summary>
    /// Returns the cached mapper for a pair and compiles it on first use. A pair requested again
    /// while it is still being compiled in the same flow gets a mapper that returns null instead,
    /// and that mapper is not stored in _mapCache.
    /// </summary>
    internal Delegate GetOrCompileMapper(Type src, Type dst)
    {
        var compilingNow = _compilingNow.Value;
        // Evitar recursión infinita detectando ciclos
        if (compilingNow != null && compilingNow.Contains((src, dst)))
        {
            // Retornar un mapper que devuelve null para evitar StackOverflow
            return GetNullMapperDelegate(src, dst);
        }

        return _mapCache.GetOrAdd((src, dst), _ =>
        {
            // Marcar este tipo como en compilación
            var previous = _compilingNow.Value;
            // A fresh copy is set instead of adding to the previous set, so sets seen by other
            // flows never change. The finally block restores the previous set.
            _compilingNow.Value = new HashSet<(Type, Type)>(previous ?? []) { (src, dst) };
            try
            {
                // Compile errors arrive wrapped in TargetInvocationException, and GetOrAdd stores
                // nothing when the factory throws.
                return (Delegate)typeof(MapperCompiler)
                    .GetMethod(nameof(MapperCompiler.Compile), BindingFlags.Static | BindingFlags.Public)!
                    .MakeGenericMethod(src, dst)
                    .Invoke(null, [this])!;
            }
            finally
            {
                // Remover este tipo de los que están en compilación
                _compilingNow.Value = previous;
            }
        });
    }

    /// <summary>
    /// Built once per pair. Value-type destinations get default, and everything else gets null.
    /// </summary>
    private static Delegate GetNullMapperDelegate(Type src, Type dst)
    {
        return _nullMapperDelegates.GetOrAdd((src, dst), _ =>
        {
            var param = Expression.Parameter(src, "src");
            var nullValue = dst.IsValueType && Nullable.GetUnderlyingType(dst) == null
                ? (Expression)Expression.Default(dst)
                : Expression.Constant(null, dst);
            var lambdaType = typeof(Func<,>).MakeGenericType(src, dst);
            return Expression.Lambda(lambdaType, nullValue, param).Compile();
        });
    }

    // Método para limpiar caché si es necesario
    public void ClearCache()
    {
        // Only compiled mappers are dropped. Map-to-existing delegates, null mappers and
        // registered converters remain.
        _mapCache.Clear();
    }

    /// <summary>
    /// Works in two phases. First come compiled assignments for the plain properties, then a
    /// reflection pass on every call handles collections whose elements can be mapped.
    /// </summary>
    private Action<TSource, TDestination> CreateMapToExistingDelegate<TSource, TDestination>()
        where TSource : class
        where TDestination : class, new()
    {
        // Crear expresión que mapea propiedades directamente sin crear nuevo objeto
        var sourceType = typeof(TSource);
        var destinationType = typeof(TDestination);
        var sourceParam = Expression.Parameter(sourceType, "source");
        var destParam = Expression.Parameter(destinationType, "destination");
        var assignments = new System.Collections.Generic.List<Expression>();

        // Mapear propiedades directamente usando reflection
        var destProperties = destinationType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var destProp in destProperties)
        {
            // Indexers are skipped.
            if (!destProp.CanWrite || destProp.GetIndexParameters().Length != 0) continue;

            var sourceProp = sourceType.GetProperty(destProp.Name, BindingFlags.Public | BindingFlags.Instance);
            if (sourceProp == null || !sourceProp.CanRead) continue;

            var destMember = Expression.Property(destParam, destProp);
            var sourceMember = Expression.Property(sourceParam, sourceProp);

            // Para colecciones, no mapear directamente - el MapCollectionDynamic se encargará
            var isSourceCollection = TypeUtils.IsCollection(sourceProp.PropertyType);
            var isDestCollection = TypeUtils.IsCollection(destProp.PropertyType);

            // Collections with mappable elements are left to the runtime pass. Other collections
            // fall through to the rules below like any property.
            if (isSourceCollection && isDestCollection)
            {
                var sourceElementType = TypeUtils.GetElementType(sourceProp.PropertyType);
                var destElementType = TypeUtils.GetElementType(destProp.PropertyType);

                // Si ambos tienen elementos y podemos mapear recursivamente, saltar ya que se maneja en runtime
                if (TypeUtils.CanMapElements(sourceElementType, destElementType))
                {
                    continue; // El MapCollectionDynamic lo manejará en la segunda parte del método
                }
            }

            // Type matches directly (covers primitives, enums, strings, and reference types with same type)
            if (destProp.PropertyType == sourceProp.PropertyType)
            {
                // Reference types are copied by reference, so the destination shares the source's
                // nested object.
                assignments.Add(Expression.Assign(destMember, sourceMember));
            }
            // Try assignability for other cases
            else if (destProp.PropertyType.IsAssignableFrom(sourceProp.PropertyType))
            {
                var convertedValue = Expression.Convert(sourceMember, destProp.PropertyType);
                assignments.Add(Expression.Assign(destMember, convertedValue));
            }
            else
            {
                // Try explicit conversion (only works for certain cases like primitive conversions)
                try
                {
                    // Un origen anulable sin valor da el valor por defecto del destino
                    var value = Nullable.GetUnderlyingType(sourceProp.PropertyType) != null && Nullable.GetUnderlyingType(destProp.PropertyType) == null
                        ? Expression.Call(sourceMember, nameof(Nullable<int>.GetValueOrDefault), Type.EmptyTypes)
                        : (Expression)sourceMember;
                    // Expression.Convert throws at build time when no conversion exists, and the
                    // catch then skips the property silently.
                    var convertedValue = Expression.Convert(value, destProp.PropertyType);
                    assignments.Add(Expression.Assign(destMember, convertedValue));
                }
                catch
                {
                    // Skip properties that can't be converted (e.g., types need converter registration)
                }
            }
        }

        // Create the lambda with the expression block
        var blockExpression = Expression.Block(assignments);
        var lambda = Expression.Lambda<Action<TSource, TDestination>>(blockExpression, sourceParam, destParam);

        // Compiled once per type pair, since the result is cached in _mapToExistingCache.
        var compiledDelegate = lambda.Compile();

        // Return a wrapper that also handles collections at runtime
        return (source, destination) =>
        {
            // First, execute the compiled delegate for all non-collection properties
            compiledDelegate(source, destination);

            // Now handle collection mapping at runtime
            foreach (var destProp in destProperties)
            {
                // The same property lookups are repeated by reflection on every call.
                if (!destProp.CanWrite || destProp.GetIndexParameters().Length != 0) continue;

                var sourceProp = sourceType.GetProperty(destProp.Name, BindingFlags.Public | BindingFlags.Instance);
                if (sourceProp == null || !sourceProp.CanRead) continue;

                // Handle collection mapping at runtime
                var isSourceCollection = TypeUtils.IsCollection(sourceProp.PropertyType);
                var isDestCollection = TypeUtils.IsCollection(destProp.PropertyType);

                if (isSourceCollection && isDestCollection)
                {
                    var sourceElementType = TypeUtils.GetElementType(sourceProp.PropertyType);
                    var destElementType = TypeUtils.GetElementType(destProp.PropertyType);

                    if (TypeUtils.CanMapElements(sourceElementType, destElementType))
                    {
                        var sourceValue = sourceProp.GetValue(source);
                        // A null source collection leaves the destination's collection untouched
                        // rather than clearing it.
                        if (sourceValue != null)
                        {
                            var mappedCollection =
                                MapCollectionDynamic(sourceValue, sourceElementType, destElementType,
                                    destProp.PropertyType);

                            // Replaces the destination collection instance; existing items are not
                            // merged.
                            destProp.SetValue(destination, mappedCollection);
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Arrays get ToArray. List&lt;&gt;, ICollection&lt;&gt;, IEnumerable&lt;&gt; and any generic
    /// interface get a List&lt;T&gt;. Other types need a constructor accepting the sequence.
    /// </summary>
    private object? MapCollectionDynamic(object sourceCollection, Type srcElementType, Type dstElementType,
        Type targetCollectionType)
    {
        var mapper = GetOrCompileMapper(srcElementType, dstElementType);

        // Usar Enumerable.Select sin Expression.Call para mejor rendimiento
        var selectMethod = typeof(System.Linq.Enumerable).GetMethods()
            .First(m => m.Name == "Select" && m.GetParameters().Length == 2)
            .MakeGenericMethod(srcElementType, dstElementType);

        // Select is lazy, so the element mapper runs when ToArray, ToList or the constructor
        // enumerates the sequence.
        var mappedEnumerable = selectMethod.Invoke(null, new[] { sourceCollection, mapper });

        // Ahora convertir al tipo de colección destino
        if (targetCollectionType.IsArray)
            return typeof(System.Linq.Enumerable).GetMethod("ToArray")!
                .MakeGenericMethod(dstElementType).Invoke(null, [mappedEnumerable]);

        if (targetCollectionType.IsGenericType)
        {
            var genericDef = targetCollectionType.GetGenericTypeDefinition();

            if (genericDef == typeof(List<>) ||
                genericDef == typeof(ICollection<>) ||
                genericDef == typeof(IEnumerable<>) ||
                targetCollectionType.IsInterface)
            {
                var toListMethod = typeof(System.Linq.Enumerable).GetMethod("ToList")!
                    .MakeGenericMethod(dstElementType);
                return toListMethod.Invoke(null, new[] { mappedEnumerable });
            }
        }

        return Activator.CreateInstance(targetCollectionType, mappedEnumerable);
    }
}
