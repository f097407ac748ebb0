/*
 * Collects the identifiers an expression depends on, each as a chain of TypedIdentifier links that
 * follows member access outward from a root name. The tree iterator calls one method per node,
 * passing a State down and combining the lists the children return. MemberAccess turns its member
 * into a postfix link that travels down to the Identifier at the root, which yields the whole
 * chain; most other nodes give their children a fresh State so no postfix leaks across. Lambda
 * reduces its body with its parameters on a stack, each tagged with the id of the enclosing call's
 * first dependency.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CuttingEdge.Conditions;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Lambda;
using PrivaVia.F2.UIRules.Utility.Values;

namespace PrivaVia.F2.UIRules.Utility
{
    public class TypedDependencyCalculator : IExpressionReduce<TypedDependencyCalculator.State,
        IEnumerable<TypedIdentifier>>
    {
        /// <summary>
        /// Top-down context for one node: whether it is the callee of an invocation, the member
        /// chain built so far above it, and the dependency that a lambda below should take as
        /// parent.
        /// </summary>
        public class State
        {
            public bool IsInvocation;
            public TypedIdentifier Postfix;
            public TypedIdentifier LamdaParent;

            public State()
            {
                IsInvocation = false;
                Postfix = null;
                LamdaParent = null;
            }
            public State(bool isInvocation)
            {
                IsInvocation = isInvocation;
                Postfix = null;
                LamdaParent = null;
            }

            public State(TypedIdentifier postfix)
            {
                IsInvocation = false;
                Postfix = postfix;
                LamdaParent = null;
            }
        }

        protected Stack<Expr.Lambda.LambdaParameter> LambdaParameters { get; set; }

        public TypedDependencyCalculator()
        {
            LambdaParameters = new Stack<Expr.Lambda.LambdaParameter>();
        }

        public IEnumerable<TypedIdentifier> Constant(Constant c, State state)
        {
            return Enumerable.Empty<TypedIdentifier>();
        }

        public IEnumerable<TypedIdentifier> Identifier(PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Identifier id, State state)
        {
            // Closes the chain. For a.b.c the outer access passes link c, the inner one passes b
            // with Next c, and here a is yielded with Next b, so Flatten gives a, b, c.
            var generatedId = new TypedIdentifier(id.Item, id.Info.Type, state.Postfix);
            yield return generatedId;
        }

        public IEnumerable<TypedIdentifier> ConvertTo(ConvertTo c, State state,
            Func<State, IEnumerable<TypedIdentifier>> operand)
        {
            return operand(new State());
        }

        public IEnumerable<TypedIdentifier> Unary(Unary u, State state,
            Func<State, IEnumerable<TypedIdentifier>> operand)
        {
            return operand(new State());
        }

        public IEnumerable<TypedIdentifier> Binary(Binary b, State state,
            Func<State, IEnumerable<TypedIdentifier>> left,
            Func<State, IEnumerable<TypedIdentifier>> right)
        {
            return left(new State()).Concat(right(new State()));
        }

        public IEnumerable<TypedIdentifier> MemberAccess(MemberAccess m, State state,
            Func<State, IEnumerable<TypedIdentifier>> expr)
        {
            // The callee of an invocation is a method name, so its member is dropped and the
            // receiver is reduced with a fresh State: a.b.M(x) yields a with Next b as the source.
            if (state.IsInvocation)
                state = new State();
            else
                state = new State(new TypedIdentifier(m.Item2, m.Info.Type, state.Postfix));

            return expr(state);
        }

        public IEnumerable<TypedIdentifier> Invocation(Invocation i, State state,
            Func<State, IEnumerable<TypedIdentifier>> reference,
            IReadOnlyList<Func<State, IEnumerable<TypedIdentifier>>> parameters)
        {
            // Source
            var sourceDep = reference(new State(isInvocation: true));

            // Parameters
            var paramDep = parameters.SelectMany(p => p(new State() { LamdaParent = sourceDep.FirstOrDefault() }));

            // Lambda arguments get the first source dependency as parent, the chain starting at a
            // for a.M(p => ...). Any postfix from an outer member access is ignored, so a.M().c
            // depends on a only.
            return sourceDep.Concat(paramDep);
        }

        public IEnumerable<TypedIdentifier> Indexer(Indexer i, State input,
            Func<State, IEnumerable<TypedIdentifier>> reference,
            IReadOnlyList<Func<State, IEnumerable<TypedIdentifier>>> parameters)
        {
            // Source
            var sourceDep = reference(new State(isInvocation: false));

            // Parameters
            var paramDep = parameters.SelectMany(p => p(new State() { LamdaParent = sourceDep.FirstOrDefault() }));

            // Unlike Invocation, the reference keeps its last member, so a.b[0] yields a with Next
            // b; a member after the indexer, as c in a.b[0].c, is not added.
            return sourceDep.Concat(paramDep);
        }

        public IEnumerable<TypedIdentifier> Lambda(Lambda l, State input,
            IReadOnlyList<Expr.Lambda.LambdaParameter> parameters,
            Expr expr)
        {
            try
            {
                foreach(var p in parameters)
                {
                    // Outside a call or indexer the parameters keep whatever Parent they already
                    // had.
                    if(input.LamdaParent != null)
                        p.Parent = input.LamdaParent.Id;

                    this.LambdaParameters.Push(p);
                }
                // The body is reduced here from a fresh State while the parameters are on the
                // stack.
                return ExpressionIteratorTDBU.Reduce<State, IEnumerable<TypedIdentifier>>(expr, this, new TypedDependencyCalculator.State());
            }
            finally
            {
                // Pops as many entries as were pushed, so the stack returns to its earlier depth
                // even when reduction throws.
                foreach(var p in parameters)
                    this.LambdaParameters.Pop();
            }
        }

        public IEnumerable<TypedIdentifier> IfThenElse(IfThenElse ifElse, State input,
            Func<State, IEnumerable<TypedIdentifier>> condition,
            Func<State, IEnumerable<TypedIdentifier>> trueExpr,
            Func<State, IEnumerable<TypedIdentifier>> falseExpr)
        {
            var c = condition(new State());
            var tE = trueExpr(new State());
            var fE = falseExpr(new State());

            // All three branches count as dependencies, whatever the condition's value.
            return c.Concat(tE).Concat(fE);
        }

        public IEnumerable<TypedIdentifier> ObjectInitializer(ObjectInitializer objectInitializer, State input,
            IReadOnlyList<(string, Func<State, IEnumerable<TypedIdentifier>>)> assignments)
        {
            // Only the assigned values are reduced; the member names in Item1 add no dependency.
            return assignments.SelectMany(t => t.Item2(new State()));
        }
    }

    public class TypedIdentifier : Identifier
    {
        public ExpressionType Type { get; }
        public TypedIdentifier Next { get; }

        public TypedIdentifier(string id, ExpressionType type, TypedIdentifier next = null) : base(id, next)
        {
            this.Type = type;
            this.Next = next;
        }

        /// <summary>
        /// Yields this link and then each following one through Next, root first.
        /// </summary>
        public IEnumerable<TypedIdentifier> Flatten()
        {
            yield return this;

            if(this.Next != null)
            {
                foreach (var rem in this.Next.Flatten())
                    yield return rem;
            }
        }
    }
}
