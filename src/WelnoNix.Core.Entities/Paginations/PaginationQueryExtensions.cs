using System.Linq.Expressions;
using System.Reflection;

namespace WelnoNix.Core.Entities.Paginations;

public static class PaginationQueryExtensions
{
    public static Expression<Func<TEntity, bool>> GetFilterPredicate<TEntity>(
     IEnumerable<FilterFromQuery> filters)
    {
        if (filters == null || !filters.Any())
            return x => true;

        var param = Expression.Parameter(typeof(TEntity), "x");
        Expression? combinedExpression = null;

        foreach (var filter in filters)
        {
            // Una propiedad "A||B" se cumple cuando se cumple en cualquiera de sus partes.
            Expression? anyPart = null;

            foreach (var part in filter.Property.Split("||"))
            {
                var memberExpression = GetNestedPropertyExpression(param, part.Trim());
                if (memberExpression == null)
                    continue;

                var propertyType = memberExpression.Type;

                try
                {
                    var constant = TypedConstant(filter.Value, propertyType);
                    Expression? filterExpression = filter.Operator switch
                    {
                        "==" or "=" => Expression.Equal(memberExpression, constant),
                        "!=" => Expression.NotEqual(memberExpression, constant),
                        ">" => Expression.GreaterThan(memberExpression, constant),
                        ">=" => Expression.GreaterThanOrEqual(memberExpression, constant),
                        "<" => Expression.LessThan(memberExpression, constant),
                        "<=" => Expression.LessThanOrEqual(memberExpression, constant),
                        "contains" when propertyType == typeof(string) =>
                            Expression.Call(memberExpression, "Contains", null, constant),

                        _ => null
                    };

                    if (filterExpression != null)
                        anyPart = anyPart == null
                            ? filterExpression
                            : Expression.OrElse(anyPart, filterExpression);
                }
                catch
                {
                    continue;
                }
            }

            if (anyPart != null)
                combinedExpression = combinedExpression == null
                    ? anyPart
                    : Expression.AndAlso(combinedExpression, anyPart);
        }

        if (combinedExpression == null)
            return x => true;

        return Expression.Lambda<Func<TEntity, bool>>(combinedExpression, param);
    }

    static MemberExpression? GetNestedPropertyExpression(Expression parameter, string propertyPath)
    {
        var props = propertyPath.Split('.');
        Expression current = parameter;

        foreach (var prop in props)
        {
            var propInfo = current.Type.GetProperty(
                prop,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase
            );
            if (propInfo == null)
                return null;
            current = Expression.Property(current, propInfo);
        }

        return current as MemberExpression;
    }

    public static Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> GetSortExpression<TEntity>(
       IEnumerable<SortFromQuery> sorts)
    {
        return queryable =>
        {
            if (sorts == null || !sorts.Any())
                return (IOrderedQueryable<TEntity>)queryable;

            IOrderedQueryable<TEntity>? orderedQuery = null;
            bool isFirst = true;

            foreach (var sort in sorts)
            {
                var parameter = Expression.Parameter(typeof(TEntity), "x");
                var memberExpression = GetNestedPropertyExpression(parameter, sort.Property);
                if (memberExpression == null)
                    continue;

                var lambda = Expression.Lambda(memberExpression, parameter);

                var methodName = isFirst
                    ? (sort.Descending ? "OrderByDescending" : "OrderBy")
                    : (sort.Descending ? "ThenByDescending" : "ThenBy");

                var method = typeof(Queryable).GetMethods()
                    .First(method =>
                        method.Name == methodName && method.GetParameters().Length == 2)
                    .MakeGenericMethod(typeof(TEntity), memberExpression.Type);

                orderedQuery = (IOrderedQueryable<TEntity>)method.Invoke(null,
                    [orderedQuery ?? queryable, lambda])!;

                isFirst = false;
            }

            return orderedQuery ?? (IOrderedQueryable<TEntity>)queryable.Provider.CreateQuery<TEntity>(queryable.Expression);
        };
    }

    public static IQueryable<TEntity> ApplyFilterIfIsNotNull<TEntity>(
        this IQueryable<TEntity> query,
        PaginationFromQuery pagination)
    {
        if (pagination.FilterFromQuery != null && pagination.FilterFromQuery.Any())
        {
            var filterExpression =
                GetFilterPredicate<TEntity>(pagination.FilterFromQuery);

            query = query.Where(filterExpression);
        }

        return query;
    }

    public static IQueryable<TEntity> ApplyOrderIfIsNotNull<TEntity>(
        this IQueryable<TEntity> query,
        PaginationFromQuery pagination)
    {
        if (pagination.SortFromQuery != null && pagination.SortFromQuery.Any())
            query = GetSortExpression<TEntity>(pagination.SortFromQuery)
                (query);

        return query;
    }

    public static IQueryable<TEntity>? OrderByDynamic<TEntity>(
    this IQueryable<TEntity> source,
    List<SortFromQuery> sortList)
    {
        if (sortList == null || sortList.Count == 0) return source;
        IOrderedQueryable<TEntity>? orderedQuery = null;

        foreach (var sort in sortList)
        {
            var parameter = Expression.Parameter(typeof(TEntity), "x");
            var propertyExpression = BuildPropertyExpression(parameter, sort.Property);

            if (propertyExpression == null) continue;

            var lambda = Expression.Lambda(propertyExpression, parameter);

            string method = orderedQuery == null
                ? (sort.Descending ? "OrderByDescending" : "OrderBy")
                : (sort.Descending ? "ThenByDescending" : "ThenBy");

            var genericMethod = typeof(Queryable)
                .GetMethods()
                .First(m => m.Name == method && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(TEntity), propertyExpression.Type);

            orderedQuery = (IOrderedQueryable<TEntity>)genericMethod.Invoke(
                null, [orderedQuery ?? source, lambda])!;
        }

        return orderedQuery ?? source;
    }

    static Expression? BuildPropertyExpression(Expression parameter, string propertyPath)
    {
        if (string.IsNullOrWhiteSpace(propertyPath)) return null;

        var properties = propertyPath.Split('.');
        Expression currentExpression = parameter;

        foreach (var property in properties)
        {
            if (string.IsNullOrWhiteSpace(property)) continue;

            if (property.Contains('[') && property.Contains(']'))
            {
                var indexStart = property.IndexOf('[');
                var indexEnd = property.IndexOf(']');
                if (indexStart < 0 || indexEnd < 0 || indexEnd <= indexStart)
                    return null;

                var pName = property[..indexStart];
                var indexStr = property.Substring(indexStart + 1, indexEnd - indexStart - 1);

                if (!int.TryParse(indexStr, out int index)) return null;

                var propInfo = currentExpression.Type
                    .GetProperty(pName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (propInfo == null) return null;

                var listExpr = Expression.Property(currentExpression, propInfo);

                var elementType = propInfo.PropertyType.GetGenericArguments().FirstOrDefault();
                if (elementType == null)
                {
                    if (propInfo.PropertyType.IsArray)
                    {
                        elementType = propInfo.PropertyType.GetElementType();
                    }
                    else
                    {
                        return null;
                    }
                }
                var elementAtMethodBase = typeof(Enumerable)
                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == "ElementAtOrDefault" && m.GetParameters().Length == 2);

                if (elementAtMethodBase == null) return null;

                var elementAtMethod = elementAtMethodBase.MakeGenericMethod(elementType!);

                var indexConstant = Expression.Constant(index);

                currentExpression = Expression.Call(elementAtMethod, listExpr, indexConstant);
            }
            else
            {
                var propInfo = currentExpression.Type
                    .GetProperty(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (propInfo == null) return null;

                currentExpression = Expression.Property(currentExpression, propInfo);
            }
        }

        return currentExpression;
    }

    public static IQueryable<TEntity> ApplySearch<TEntity>(
        this IQueryable<TEntity> query,
        string term,
        List<string>? visibleProperties = null)
    {
        if (string.IsNullOrWhiteSpace(term))
            return query;

        if (visibleProperties == null || visibleProperties.Count == 0)
            return query;

        var param = Expression.Parameter(typeof(TEntity), "x");

        Expression? combinedExpression = null;

        foreach (var prop in visibleProperties)
        {
            var member = BuildPropertyExpression(param, prop);
            if (member == null || member.Type != typeof(string))
                continue;

            var containsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string) });
            if (containsMethod == null)
                continue;

            var constant = Expression.Constant(term, typeof(string));

            var notNull = Expression.NotEqual(member, Expression.Constant(null, typeof(string)));

            var containsCall = Expression.Call(member, containsMethod, constant);

            var condition = Expression.AndAlso(notNull, containsCall);


            combinedExpression = combinedExpression == null
                ? condition
                : Expression.OrElse(combinedExpression, condition);
        }

        if (combinedExpression == null)
            return query;

        var lambda = Expression.Lambda<Func<TEntity, bool>>(combinedExpression, param);
        return query.Where(lambda);
    }


    public static IQueryable<TEntity> ApplyFilters<TEntity>(
    this IQueryable<TEntity> query,
    IEnumerable<FilterFromQuery>? filters)
    {
        if (filters == null) return query;

        var param = Expression.Parameter(typeof(TEntity), "x");
        Expression? currentCondition = null;

        foreach (var filter in filters)
        {
            string op = filter.Property.Contains("||") ? "||" : filter.Property.Contains("&&") ? "&&" : "";
            string[] orSegments = !string.IsNullOrEmpty(op)
                ? filter.Property.Split(op, StringSplitOptions.RemoveEmptyEntries)
                : [filter.Property];

            Expression? orN = null;

            foreach (var segment in orSegments)
            {

                Expression comparison;
                string path = segment.Trim();

                if (path.Contains('[') && path.Contains(']'))
                {
                    var member = BuildPropertyExpression(param, path);
                    if (member == null)
                        continue;

                    var constant = Expression.Constant(filter.Value);
                    comparison = BuildComparison(member, constant, filter.Operator, member.Type);
                }
                else
                {
                    var root = path.Split('.')[0];
                    var prop = typeof(TEntity).GetProperty(
                        root,
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase
                    );
                    if (prop != null &&
                        typeof(System.Collections.IEnumerable).IsAssignableFrom(prop.PropertyType) &&
                        prop.PropertyType != typeof(string))
                    {
                        // Property String collection → xử lý Any
                        comparison = BuildCollectionFilter(param, path, filter.Value, filter.Operator);
                    }
                    else
                    {
                        var member = BuildPropertyExpression(param, path);
                        if (member == null)
                            continue;

                        var constant = Expression.Constant(filter.Value);
                        comparison = BuildComparison(member, constant, filter.Operator, member.Type);
                    }
                }

                if (comparison == null) continue;

                orN = orN == null
                    ? comparison
                    : op == "||"
                        ? Expression.OrElse(orN, comparison)
                        : Expression.AndAlso(orN, comparison);


            }

            if (orN == null)
                continue;

            // AND với filter trước
            currentCondition = currentCondition == null
                ? orN
                : Expression.AndAlso(currentCondition, orN);

        }

        if (currentCondition == null)
            return query;

        var lambda = Expression.Lambda<Func<TEntity, bool>>(currentCondition, param);
        return query.Where(lambda);
    }



    static Expression? GetNestedProperty(Expression parameter, string propertyPath)
    {
        if (string.IsNullOrWhiteSpace(propertyPath))
            return null;

        string[] props = propertyPath.Split('.');

        Expression current = parameter;

        foreach (var prop in props)
        {
            if (string.IsNullOrWhiteSpace(prop))
                continue;

            var propInfo = current.Type.GetProperty(
                prop,
                BindingFlags.Public |
                BindingFlags.Instance |
                BindingFlags.IgnoreCase);

            if (propInfo == null)
                return null;

            current = Expression.Property(current, propInfo);
        }

        return current;
    }
    static ConstantExpression TypedConstant(object? value, Type propertyType)
    {
        var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        var typed = type.IsEnum ? Enum.Parse(type, value!.ToString()!, true)
            : type == typeof(Guid) ? Guid.Parse(value!.ToString()!)
            : Convert.ChangeType(value, type);
        return Expression.Constant(typed, propertyType);
    }

    static Expression BuildComparison(
        Expression left,
        Expression right,
        string op,
        Type propertyType
    )
    {
        var toLower = typeof(string).GetMethod("ToLower", Type.EmptyTypes)!;

        var containsMethod = typeof(string)
            .GetMethod("Contains", new[] { typeof(string) })!;

        Expression Typed() => TypedConstant(((ConstantExpression)right).Value, propertyType);

        return op switch
        {
            "=" or "==" =>
                Expression.Equal(
                    left,
                    Typed()),

            "!=" =>
                Expression.NotEqual(
                    left,
                    Typed()),

            ">" =>
                Expression.GreaterThan(
                    left,
                    Typed()),

            "<" =>
                Expression.LessThan(
                    left,
                    Typed()),

            ">=" =>
                Expression.GreaterThanOrEqual(
                    left,
                    Typed()),

            "<=" =>
                Expression.LessThanOrEqual(
                    left,
                    Typed()),

            "LIKE" when propertyType == typeof(string) =>
                Expression.Call(left, containsMethod, right),

            "ILIKE" when propertyType == typeof(string) =>
                Expression.Call(
                    Expression.Call(left, toLower),
                    containsMethod,
                    Expression.Call(right, toLower)),

            "contains" when propertyType == typeof(string) =>
                Expression.Call(
                    Expression.Call(left, toLower),
                    containsMethod,
                    Expression.Call(right, toLower)
                ),

            _ => null!
        };
    }


    static Expression BuildCollectionFilter(
    Expression root,
    string path,
    string value,
    string op)
    {
        var parts = path.Split('.');

        var collectionPropertyName = parts[0];
        var rest = parts.Skip(1);

        var childPath = string.Join('.', rest);

        var prop = root.Type.GetProperty(
            collectionPropertyName,
            BindingFlags.Public |
            BindingFlags.Instance |
            BindingFlags.IgnoreCase);

        if (prop == null)
            return null!;

        var collectionExpr =
            Expression.Property(root, prop);

        var elementType = prop.PropertyType
            .GetGenericArguments()
            .FirstOrDefault();

        if (elementType == null)
        {
            if (prop.PropertyType.IsArray)
            {
                elementType = prop.PropertyType.GetElementType();
            }
            else
            {
                return null!;
            }
        }


        var elementParam =
            Expression.Parameter(
                elementType!,
                "e");

        var memberExpr = string.IsNullOrEmpty(childPath)
            ? elementParam
            : BuildPropertyExpression(
                elementParam,
                childPath);

        if (memberExpr == null)
            return null!;

        var constant =
            Expression.Constant(value);

        var predicateBody =
            BuildComparison(
                memberExpr,
                constant,
                op,
                memberExpr.Type);

        if (predicateBody == null)
            return null!;

        var lambda =
            Expression.Lambda(
                predicateBody,
                elementParam);

        //  Lấy generic Any<T>() đúng chuẩn
        var anyMethodDefinition = typeof(Enumerable)
            .GetMethods(BindingFlags.Static | BindingFlags.Public)
            .FirstOrDefault(m =>
                m.Name == "Any" &&
                m.GetParameters().Length == 2)!;

        if (anyMethodDefinition == null)
            return null!;

        var anyMethod =
            anyMethodDefinition.MakeGenericMethod(
                elementType!);

        return Expression.Call(
            anyMethod,
            collectionExpr,
            lambda);
    }

}
