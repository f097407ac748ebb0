/*
 * Computes the set of identifiers an expression depends on by passing a State down the tree while
 * sets flow back up. Each composite handler gets its children as functions of State and chooses
 * the State each child sees. Member names to the right are threaded down as a Postfix chain and
 * attached when the chain's root identifier is reached. Lambda parameters are pushed on a stack
 * shared by the whole calculator, so Identifier can map a parameter's members onto the source of
 * the enclosing call. Binary, unary, conversion, conditional and initializer nodes give children a
 * fresh State, so no chain crosses them.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using System.Collections.Generic;
using System;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Lambda;
using static PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility
{
    public class DependencyCalculator: IExpressionReduce<DependencyCalculator.State, HashSet<Identifier>>
    {
        /// <summary>
        /// When true, identifiers reached in callee position produce nothing and member access
        /// under a call drops its chain, so method names never appear.
        /// </summary>
        protected bool ExcludeMethods { get; set; }
        protected bool IncludeLambdaParameterIdentifiers { get; set; }
        /// <summary>
        /// Stack enumeration is top-first, so an inner lambda's parameter shadows an outer one with
        /// the same name.
        /// </summary>
        protected Stack<Expr.Lambda.LambdaParameter> LambdaParameters { get; set; } 

        public DependencyCalculator(bool excludeMethods, bool includeLambdaParameterIdentifiers) {
            ExcludeMethods = excludeMethods;
            IncludeLambdaParameterIdentifiers = includeLambdaParameterIdentifiers;
            LambdaParameters = new Stack<Expr.Lambda.LambdaParameter>();
        }

        public HashSet<Identifier> Constant(Constant c, State state)
        {
            return new HashSet<Identifier>();
        }

        public HashSet<Identifier> Identifier(Expr.Identifier id, State state)
        {
            // ExcludeMethods means that we exclude the identifiers that are addressing methods but not attribute on CBOs
            if (ExcludeMethods && state.IsInvocation)
            {
                return new HashSet<Identifier>();

            } else if (id.Info.Type.BaseType == TypeId.Class)
            // We only include SetIdentifiers if they apply to an attribute 
            {
                return new HashSet<Identifier>() { };
            } else if (id.Info.Type.BaseType == TypeId.Set)
            {
                return new HashSet<Identifier>() { new SetIdentifier(id.Item, state.Postfix) };
            } else
            {
                var identifier = new Identifier(id.Item, state.Postfix);
                var parameter = LambdaParameters.FirstOrDefault(p => p.Name == id.Item);
                // If this is a lambda parameter or nested in one, we assign it to that identifier
                if (!(parameter is null))
                {
                    if (!(state.Postfix is null))
                    {
                        // A member of a lambda parameter is recorded against the parameter's
                        // parent, keeping only the first postfix name: in xs.Where(p => p.Age > 1)
                        // this yields a MemberIdentifier built from Age and xs.
                        identifier = new MemberIdentifier(state.Postfix.Id, new Identifier(parameter.Parent, null));
                    }
                    else if (!IncludeLambdaParameterIdentifiers)
                    {
                        // A bare parameter with no member after it contributes nothing unless
                        // IncludeLambdaParameterIdentifiers is set.
                        return new HashSet<Identifier>();
                    }
                }
                return new HashSet<Identifier>() { identifier };
            }
        }

        public HashSet<Identifier> ConvertTo(ConvertTo c, State state, Func<State, HashSet<Identifier>> operand)
        {
            return operand(new State());
        }

        public HashSet<Identifier> Unary(Unary u, State state, Func<State, HashSet<Identifier>> operand)
        {
            return operand(new State());
        }

        public HashSet<Identifier> Binary(Binary b, State state, Func<State, HashSet<Identifier>> left, Func<State, HashSet<Identifier>> right)
        {
            var leftId = left(new State());
            var rightId = right(new State());
            leftId.UnionWith(rightId);
            return leftId;
        }

        public HashSet<Identifier> MemberAccess(MemberAccess m, State state, Func<State, HashSet<Identifier>> expr)
        {
            // If this is a method we exlude the method names from the dependency
            if (ExcludeMethods && state.IsInvocation)
                state = new State();
            else
                // Otherwise we assign the identifier as a postfix to the prefix
                // such that the most right most member of the preceeding expression 
                // has it as a postfix.
                state = new State(new Identifier(m.Item2, state.Postfix));

            // Chains are built from the outside in: for a.b.c the outer access passes Postfix c,
            // the inner one wraps it as b→c, and Identifier returns a→b→c. The new State also
            // clears IsInvocation, so a is not treated as a method.
            return expr(state);
        }

        public HashSet<Identifier> Invocation(Invocation i, State state, Func<State, HashSet<Identifier>> reference, IReadOnlyList<Func<State, HashSet<Identifier>>> parameters)
        {
            // The callee is reduced with IsInvocation set so that, under ExcludeMethods, the
            // method name is cut from its chain.
            var sourceDep = reference(new State(isInvocation: true));
            var paramDep = new HashSet<Identifier>();
            // Each argument's LamdaParent is the rightmost source element of whichever identifier
            // the set enumerates first. An empty source gives null, and lambda parameters then
            // keep their current Parent.
            foreach (var p in parameters.Select(p => p(new State() { LamdaParent = GetMostRighthandSourceDep(sourceDep.FirstOrDefault()) })))
                paramDep.UnionWith(p);
            var dependencies = sourceDep.Union(paramDep);
            // A member after the call, as in xs.First().Name, is also recorded against the element
            // the call was made on (xs here).
            if (sourceDep.Count != 0 && !(state.Postfix is null))
            {
                var firstDep = GetMostRighthandSourceDep(sourceDep.First());
                var postfix = RemoveMethod(firstDep);
                var memberIdentifier = new MemberIdentifier(state.Postfix.Id, null, postfix);
                dependencies = dependencies.Union(new[] { memberIdentifier });
            }
            return dependencies.ToHashSet();
        }

        private Identifier RemoveMethod(Identifier id)
        {
            // Returns a rebuilt copy of the chain without its last element, which is taken to be
            // the method name. For example, a→b→Where becomes a→b, while a single-element chain is
            // returned as is.
            if (id.Next is null)
                return id;
            else
                return Remove(id);

            static Identifier Remove(Identifier id)
            {
                if (id.Next is null)
                    return null;
                var next = Remove(id.Next);
                return new Identifier(id.Id, next);
            }
        }

        public HashSet<Identifier> Indexer(Indexer i, State input, Func<State, HashSet<Identifier>> reference, IReadOnlyList<Func<State, HashSet<Identifier>>> parameters)
        {
            var sourceDep = reference(new State());
            var paramDep = new HashSet<Identifier>();
            foreach (var p in parameters.Select(p => p(new State() { LamdaParent = GetMostRighthandSourceDep(sourceDep.FirstOrDefault()) })))
                paramDep.UnionWith(p);
            var dependencies = sourceDep.Union(paramDep);
            if (sourceDep.Count != 0 && !(input.Postfix is null))
            {
                var firstDep = GetMostRighthandSourceDep(sourceDep.First());
                // For an indexed call the trailing method name is dropped. Otherwise the element
                // after the rightmost source is used, or the rightmost element itself when it ends
                // the chain.
                var postfix = i.Item1 is Invocation ? RemoveMethod(firstDep) : firstDep.Next ?? firstDep;
                var memberIdentifier = new MemberIdentifier(input.Postfix.Id, null, postfix);
                dependencies = dependencies.Union(new[] { memberIdentifier });
            }
            return dependencies.ToHashSet();
        }

        private Identifier GetMostRighthandSourceDep(Identifier sourceDep)
        {
            var rightest = sourceDep;
            // Without ExcludeMethods the chain still ends in a method name, so the walk stops one
            // element earlier. For xs.Where both settings therefore stop at xs. A null input
            // returns null.
            while (ExcludeMethods ? rightest?.Next is not null : rightest?.Next?.Next is not null)
            {
                rightest = rightest.Next;
            }
            return rightest;
        }
        

        public HashSet<Identifier> Lambda(Lambda l, State input, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
        {
            try
            {
                foreach (var parameter in parameters)
                {
                    // This mutates the parameter object itself, overwriting Parent whenever the
                    // enclosing call supplied a source.
                    if (!(input.LamdaParent is null))
                        parameter.Parent = input.LamdaParent.Id;
                    LambdaParameters.Push(parameter);
                }
                return expr.Reduce(this, new State());
            } finally
            {
                // Pops exactly as many entries as were pushed, which restores the stack even when
                // the body throws.
                foreach (var parameter in parameters)
                    LambdaParameters.Pop();
            }

        }

        public HashSet<Identifier> IfThenElse(IfThenElse ifElse, State input, Func<State, HashSet<Identifier>> condition, Func<State, HashSet<Identifier>> trueExpr, Func<State, HashSet<Identifier>> falseExpr)
        {
            // The condition and both branches contribute whichever branch would run, and each
            // starts with a fresh State.
            var conditionDeps = condition(new State()); 
            var trueExprDeps = trueExpr(new State());
            var falseExprDeps = falseExpr(new State());
            conditionDeps.UnionWith(trueExprDeps);
            conditionDeps.UnionWith(falseExprDeps);
            return conditionDeps;
        }
        public HashSet<Identifier> ObjectInitializer(ObjectInitializer objectInitializer, State input, IReadOnlyList<(string, Func<State, HashSet<Identifier>>)> assignments) {
            return assignments.SelectMany(t => t.Item2(new State())).ToHashSet();
        }

        /// <summary>
        /// IsInvocation marks a callee, Postfix holds the member chain to the right of the current
        /// node, and LamdaParent names the source whose lambda arguments are being reduced.
        /// </summary>
        public class State
        {
            public bool IsInvocation;
            public Identifier Postfix;
            public Identifier LamdaParent;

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

            public State(Identifier postfix)
            {
                IsInvocation = false;
                Postfix = postfix;
                LamdaParent = null;
            }
        }
    }
}
