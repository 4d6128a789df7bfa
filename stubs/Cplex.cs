// Stand-in for the part of IBM ILOG CPLEX's .NET API (ILOG.Concert, ILOG.CPLEX) that src/ALG.cs
// calls; CPLEX itself is not served here. The model is kept here and handed to Google.OrTools at
// each Solve: CLP for a pure LP (with duals), SCIP when any variable is Bool.
using System.Collections.Generic;
using Google.OrTools.LinearSolver;
using ILOG.Concert;

namespace ILOG.Concert
{
    public enum NumVarType { Float, Bool }

    public interface INumVar
    {
        double LB { get; set; }
        double UB { get; set; }
    }

    public interface IRange { }

    public interface ILinearNumExpr
    {
        void AddTerm(double coef, INumVar var);
    }

    public interface IObjective
    {
        ILinearNumExpr Expr { get; set; }
    }

    /// <summary>A variable's coefficients in objective and rows, added when the variable is made.</summary>
    public class Column
    {
        internal readonly List<KeyValuePair<ILinearNumExpr, double>> Entries = new List<KeyValuePair<ILinearNumExpr, double>>();

        internal Column(ILinearNumExpr expr, double value)
        {
            Entries.Add(new KeyValuePair<ILinearNumExpr, double>(expr, value));
        }

        public Column And(Column other)
        {
            Entries.AddRange(other.Entries);
            return this;
        }
    }
}

namespace ILOG.CPLEX
{
    public class Cplex
    {
        public enum Status { Unknown, Optimal, Infeasible }

        class Var : INumVar
        {
            public double LB { get; set; }
            public double UB { get; set; }
            public bool Bool;
            public string Name;
            public double Value;
        }

        class LinearExpr : ILinearNumExpr
        {
            public readonly List<KeyValuePair<Var, double>> Terms = new List<KeyValuePair<Var, double>>();

            public void AddTerm(double coef, INumVar var)
            {
                Terms.Add(new KeyValuePair<Var, double>((Var)var, coef));
            }

            // A variable met more than once adds up.
            public Dictionary<Var, double> Sum()
            {
                Dictionary<Var, double> sum = new Dictionary<Var, double>();
                foreach (KeyValuePair<Var, double> term in Terms)
                    sum[term.Key] = (sum.TryGetValue(term.Key, out double c) ? c : 0) + term.Value;
                return sum;
            }
        }

        class Range : IRange
        {
            public double LB, UB, Dual;
            public LinearExpr Expr;
        }

        class Objective : IObjective
        {
            public bool Maximize;
            public ILinearNumExpr Expr { get; set; } = new LinearExpr();
        }

        readonly List<Var> vars = new List<Var>();
        readonly List<Range> ranges = new List<Range>();
        Objective objective = new Objective();
        Status status = Status.Unknown;

        public double ObjValue { get; private set; }

        public double GetObjValue() { return ObjValue; }

        public Status GetStatus() { return status; }

        /// <summary>
        /// Without a successful Solve this gives 0 or a stale value, where CPLEX throws.
        /// </summary>
        public double GetValue(INumVar var) { return ((Var)var).Value; }

        public double GetDual(IRange range) { return ((Range)range).Dual; }

        public IObjective AddMaximize() { return objective = new Objective { Maximize = true }; }

        public IObjective AddMinimize() { return objective = new Objective(); }

        public IObjective AddMinimize(ILinearNumExpr expr, string name) { return objective = new Objective { Expr = expr }; }

        public ILinearNumExpr LinearNumExpr() { return new LinearExpr(); }

        public INumVar NumVar(double lb, double ub, NumVarType type, string name)
        {
            Var var = new Var { LB = lb, UB = ub, Bool = type == NumVarType.Bool, Name = name };
            vars.Add(var);
            return var;
        }

        public INumVar NumVar(Column column, double lb, double ub)
        {
            INumVar var = NumVar(lb, ub, NumVarType.Float, "");
            foreach (KeyValuePair<ILinearNumExpr, double> entry in column.Entries)
                entry.Key.AddTerm(entry.Value, var);
            return var;
        }

        public IRange AddRange(double lb, double ub) { return AddRange(lb, new LinearExpr(), ub); }

        public IRange AddRange(double lb, ILinearNumExpr expr, double ub)
        {
            Range range = new Range { LB = lb, UB = ub, Expr = (LinearExpr)expr };
            ranges.Add(range);
            return range;
        }

        public Column Column(IObjective objective, double value) { return new Column(objective.Expr, value); }

        public Column Column(IRange range, double value) { return new Column(((Range)range).Expr, value); }

        // double.MinValue and double.MaxValue stand for no bound.
        static double Bound(double b)
        {
            return b == double.MinValue ? double.NegativeInfinity : b == double.MaxValue ? double.PositiveInfinity : b;
        }

        public bool Solve()
        {
            bool mip = vars.Exists(v => v.Bool);
            using Solver solver = Solver.CreateSolver(mip ? "SCIP" : "CLP");
            Dictionary<Var, Variable> columns = new Dictionary<Var, Variable>();
            foreach (Var var in vars)
                columns[var] = var.Bool ? solver.MakeIntVar(Bound(var.LB), Bound(var.UB), var.Name)
                                        : solver.MakeNumVar(Bound(var.LB), Bound(var.UB), var.Name);
            List<Constraint> rows = new List<Constraint>();
            foreach (Range range in ranges)
            {
                Constraint row = solver.MakeConstraint(Bound(range.LB), Bound(range.UB));
                foreach (KeyValuePair<Var, double> term in range.Expr.Sum())
                    row.SetCoefficient(columns[term.Key], term.Value);
                rows.Add(row);
            }
            Dictionary<Var, double> goalTerms = ((LinearExpr)objective.Expr).Sum();
            Google.OrTools.LinearSolver.Objective goal = solver.Objective();
            foreach (KeyValuePair<Var, double> term in goalTerms)
                goal.SetCoefficient(columns[term.Key], term.Value);
            goal.SetOptimizationDirection(objective.Maximize);

            Solver.ResultStatus result = solver.Solve();
            status = result == Solver.ResultStatus.OPTIMAL ? Status.Optimal
                   : result == Solver.ResultStatus.INFEASIBLE ? Status.Infeasible : Status.Unknown;
            // Only a proven optimum gives true here, while CPLEX's Solve also returns true for a
            // feasible solution not proven optimal.
            if (status != Status.Optimal)
                return false;
            foreach (Var var in vars)
                var.Value = columns[var].SolutionValue();
            // The objective of the solution itself: SCIP's own figure can stray from it by 1e-4
            // when the duals reach 1e6, which column generation then takes for an improving column.
            ObjValue = 0;
            foreach (KeyValuePair<Var, double> term in goalTerms)
                ObjValue += term.Value * term.Key.Value;
            // OR-Tools' duals follow reduced cost = objective coefficient - sum(dual x entry).
            if (!mip)
                for (int r = 0; r < ranges.Count; r++)
                    ranges[r].Dual = rows[r].DualValue();
            return true;
        }
    }
}
