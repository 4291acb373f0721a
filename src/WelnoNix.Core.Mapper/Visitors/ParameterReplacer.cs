/*
 * Rewrites an expression tree by swapping one parameter node, matched by reference, for another
 * expression, so a lambda body can be rebound onto a different input; other parameters stay
 * unchanged.
 */
namespace WelnoNix.Core.Mapper.Visitors;
using System.Linq.Expressions;

    public class ParameterReplacer : ExpressionVisitor
    {
        private readonly ParameterExpression _from;
        private readonly Expression _to;

        public ParameterReplacer(ParameterExpression from, Expression to)
        {
            _from = from;
            _to = to;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            return node == _from ? _to : base.VisitParameter(node);
        }
    }
