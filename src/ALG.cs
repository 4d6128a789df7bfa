/*
 * Solves a linear master problem by column generation for sensor placement over T events, using
 * one mixed-integer pricing model per event and one budget pricing model. initiate builds every
 * model, then optalg loops: it minimizes each pricing model over its current reduced-cost
 * objective, adds the most negative one (after adding its convexity dual) to the master as a
 * column, re-solves the master and rebuilds all reduced costs from the new duals. The loop stops
 * when no model prices below -0.00001. updatedelta fixes z entries for a branch and childinitiate
 * reruns the loop under those bounds, with childStat reporting whether any starting penalty column
 * is still in use.
 */
using ILOG.Concert;
using ILOG.CPLEX;
using System;
using System.Collections.Generic;

namespace CG_SN
{
    /// <summary>
    /// Every method works on one master and T+1 pricing models that share the variable and dual
    /// arrays, so GetDual must follow each master solve and come before UpdateSS1 and UpdateSS2.
    /// </summary>
    class ALG //GilmoreComDynamic
    {
        /// <summary>
        /// True only while none of the starting penalty columns (the first T entries of lambda1 and
        /// lambda2[0]) has a value above 0.00001; optalg also clears it when a pricing model is
        /// infeasible.
        /// </summary>
        public bool childStat;
        /// <summary>
        /// GetChildState fills this with the positions of penalty columns that are still positive;
        /// event positions and the budget position 0 share the list.
        /// </summary>
        List<int> posArtificial = new List<int>();
        
        /// <summary>
        /// Number of penalty columns at the head of lambda1, set to T by MasterConst; LVz and
        /// LVevent are indexed by (lambda1 position − contVarNo).
        /// </summary>
        int contVarNo;
        double MPobj;
        double upperbound = double.MaxValue;

        int I, // # of PoIs
            K, // # of sensor types
            T; // # of events
        /// <summary>
        /// Links S and W in the event models, and appears as BigM*T on the right-hand side of the
        /// master Nu rows.
        /// </summary>
        int BigM;
        /// <summary>
        /// Read as a[i, point, k] in the coverage constraints, where the middle index runs over
        /// 0..I-1 and pairs with d.
        /// </summary>
        int[,,] a;
        int[] d; //d[i]
        /// <summary>
        /// Indexed by sensor type k wherever it is used.
        /// </summary>
        double[] c; //c[i]
        /// <summary>
        /// E[k] and e[k] appear only as floor(E[k]/e[k]), the most S one type-k sensor may take;
        /// for example E=10 and e=3 give 3.
        /// </summary>
        double[] E;
        double[] e;
        double B;

        //sub ------ sub////
        Cplex[] SubPrsE; //Problems: (5, T)
        Cplex[] SubPr2; //Problems: 2
        INumVar[,,] z_ike;
        INumVar[,,] S_ike;
        INumVar[] W_e;
        INumVar[,] x_ik;

        /// <summary>
        /// Coverage ranges of the event models, indexed [point, event].
        /// </summary>
        IRange[,] equation1; // [n][T]   ∑_i a_ik^t * z_ik^t<= d
        IRange[,] equation2; // [n][T]  S_ik^t - W_e <= 0
        IObjective[] ReducedCostE; // [T] Objective

        IObjective[] ReducedCost2;

        /// <summary>
        /// Rebuilt by UpdateSS1 from the latest duals and copied into ReducedCostE before each
        /// solve.
        /// </summary>
        List<ILinearNumExpr> reducedCostsE;
        List<ILinearNumExpr> reducedCosts2;
        //sub ------ sub////


        //master -----
        private Cplex masterSolver;
        /// <summary>
        /// Penalty columns carry -1e6 here and generated event columns carry their W value.
        /// </summary>
        IObjective LifeTime;
        /// <summary>
        /// Alpha row (i,k) is total S over events minus floor(E[k]/e[k])·x ≤ 0, and Gama row
        /// (i,k,t) is z − x ≤ 0, once column weights are applied.
        /// </summary>
        IRange[,] Alpha_ik;
        IRange[,,] Gama_ike;
        /// <summary>
        /// Mu row j takes S − W from event columns at or before j, and Nu row j takes S from events
        /// up to j and W from later events.
        /// </summary>
        IRange[,,] Mu_ike;
        IRange[,,] Nu_ike;
        /// <summary>
        /// Row t pairs events t and t+1, so it holds T-1 entries.
        /// </summary>
        IRange[] Epsilon_e;
        IRange[] Beta_e;
        IRange[] Theta;

        /// <summary>
        /// Penalty columns (bounds 0..MaxValue) come first, then generated columns bounded 0..1 in
        /// the order of LVz and LVevent.
        /// </summary>
        List<INumVar> lambda1 = new List<INumVar>();
        /// <summary>
        /// lambda2[0] is the budget penalty column; later entries are generated installation
        /// columns in the order of LVx.
        /// </summary>
        List<INumVar> lambda2 = new List<INumVar>();

        /// <summary>
        /// -1 leaves z[i,k,t] free, while 0 or 1 fixes it in updatedelta.
        /// </summary>
        int[,,] bz;

        /// <summary>
        /// GetDual refreshes these dual copies after each master solve, and the reduced-cost
        /// builders and the pricing test in optalg read them.
        /// </summary>
        double[] epsilon_e;
        double[,] alpha_ik;
        double[,,] gama_ike;
        double[,,] mu_ike;
        double[,,] nu_ike;
        double[] beta_e;
        double[] theta;
        //master -----


        //for resuming usage
        double[,,] Mz;
        /// <summary>
        /// Best pricing solution of the current pass; only the slice of the chosen event is
        /// rewritten.
        /// </summary>
        double[,,] zSub;
        double[,,] sSub;
        double[] wSub;
        double[,] xSub;
        /// <summary>
        /// Each generated event column's pattern has only its own event's slice nonzero; LVevent
        /// holds that event.
        /// </summary>
        List<double[,,]> LVz;
        List<double[,]> LVx;
        List<int> LVevent = new List<int>();

        //
        double[] subLower;
        public int Noofp = 0;
        double energyLB = 0;
        double budgetLB;
        double bestObj;
        
        

        /// <summary>
        /// Stores the data and creates every solver with an empty objective; variables, rows and
        /// objective expressions are added only in initiate.
        /// </summary>
        public ALG(int I,
            int K,
            int T,
            double B,
            double[] c,
            double[] E,
            double[] e,
            int[] d,
            int[,,] a, 
            int BigM, double bestObj)
        {

            this.I = I;
            this.K = K;
            this.T = T;
            this.B = B;
            this.c = c;
            this.E = E;
            this.e = e;
            this.d = d;
            this.a = a;
            this.BigM = BigM;
            this.bestObj = bestObj;

            // One pricing model per event, each with its own copy of the z, S and W variables for
            // that event index.
            SubPrsE = new Cplex[T];
            ReducedCostE = new IObjective[T];
            for (int t = 0; t < T; t++)
            {
                SubPrsE[t] = new Cplex();
                ReducedCostE[t] = SubPrsE[t].AddMinimize();

            }

            // The single budget model sits in a one-element array so it is handled like the event
            // models.
            SubPr2 = new Cplex[1];
            ReducedCost2 = new IObjective[1];
            for (int t = 0; t < 1; t++)
            {
                SubPr2[t] = new Cplex();
                ReducedCost2[t] = SubPr2[t].AddMinimize();

            }

            reducedCostsE = new List<ILinearNumExpr>();
            reducedCosts2 = new List<ILinearNumExpr>();

            z_ike = new INumVar[I, K, T];
            S_ike = new INumVar[I, K, T];
            W_e = new INumVar[T];
            Mz = new double[I,K,T];


            x_ik = new INumVar[I, K];

            equation1 = new IRange[I, T];
            equation2 = new IRange[1, T];


            //master -----
            masterSolver = new Cplex();
            LifeTime = masterSolver.AddMaximize();
            LVz = new List<double[,,]>();
            LVx = new List<double[,]>();
            //master -----

            epsilon_e = new double[T-1];
            alpha_ik = new double[I, K];
            gama_ike = new double[I, K, T];
            mu_ike = new double[I, K, T];
            nu_ike = new double[I, K, T];
            beta_e = new double[T];
            theta = new double[1];

            zSub = new double[I, K, T];
            sSub = new double[I, K, T];
            wSub = new double[T];
            xSub = new double[I,K];


            subLower = new double[T];

        }
        
        /// <summary>
        /// Order matters: MasterConst ends by calling UpdateSS1 and UpdateSS2, which build
        /// expressions over the pricing variables, so those variables must exist first, and optalg
        /// needs those expressions.
        /// </summary>
        public void initiate()
        {
            for (int t = 0; t < T; t++)
            {
                //for master initialization
                SubProblemVaribles(t);
                //
                SubProblemConst(t);
            }
            SubProblemVaribles2(); //for master initialization
            SubProblemConst2();

            MasterConst();

            optalg();

            GetChildState();
        }

        /// <summary>
        /// Repeats pricing and master re-solves until no column improves, then rebuilds Mz and
        /// records the master objective.
        /// </summary>
        void optalg()
        {
            bool optimal = false;
            while (!optimal)
            {
                optimal = true;
                
                int whichsub = -1;
                // A column is added only below -0.00001, so values at or just below zero from the
                // solver do not count as improving.
                double subobj = -0.00001;

                // All T+1 models are solved before any is inspected; index T stands for the budget
                // model.
                for (int i = 0; i < T + 1; i++)
                {
                    if (i != T)
                    {
                        // Reassigned on each pass because UpdateSS1 rebuilds the list with new
                        // expression objects.
                        ReducedCostE[i].Expr = reducedCostsE[i];
                        SubPrsE[i].Solve();
                    }
                    else
                        if (i == T)
                        {
                            ReducedCost2[0].Expr = reducedCosts2[0];
                            SubPr2[0].Solve();
                        }

                }//////////*****************************************



                for (int i = 0; i < T + 1; i++)
                {
                    #region Collecting
                    if (i != T)
                    {
                        // An infeasible model clears the current choice, although a later model in
                        // the same scan may still set it.
                        if (SubPrsE[i].GetStatus() == Cplex.Status.Infeasible)
                        {
                            whichsub = -1;
                            childStat = false;
                        }
                        else
                        {
                            // Reduced cost is the pricing minimum plus the event's convexity dual;
                            // for example ObjValue -3.2 with beta 2.5 gives -0.7, which beats the
                            // threshold and any larger value seen so far.
                            if (SubPrsE[i].ObjValue + beta_e[i] < subobj)
                            {
                                subobj = SubPrsE[i].ObjValue + beta_e[i] ;
                                whichsub = i;

                                for (int ii = 0; ii < I; ii++)
                                    for (int kk = 0; kk < K; kk++)
                                    {
                                        zSub[ii, kk, i] = SubPrsE[i].GetValue(z_ike[ii, kk, i]);
                                        sSub[ii, kk, i] = SubPrsE[i].GetValue(S_ike[ii, kk, i]);
                                    }
                                wSub[i] = SubPrsE[i].GetValue(W_e[i]);
                            }
                        }
                    }


                    ////
                    if (i == T)
                    {
                        if (SubPr2[0].GetStatus() == Cplex.Status.Infeasible)
                        {
                            whichsub = -1;
                            childStat = false;
                        }
                        else
                        {
                            if (SubPr2[0].ObjValue + theta[0] < subobj)
                            {
                                subobj = SubPr2[0].ObjValue + theta[0];
                                whichsub = i;

                                for (int ii = 0; ii < I; ii++)
                                    for (int kk = 0; kk < K; kk++)
                                        xSub[ii, kk] = SubPr2[0].GetValue(x_ik[ii, kk]);
                            }
                        }
                    }

                    #endregion Collecting
                }

                // whichsub stays -1 when nothing prices out, leaving optimal true and ending the
                // loop.
                if (whichsub != -1)
                {
                    if (whichsub < T)
                    {
                        optimal = false;
                        #region Update_Master_0

                        // Fresh arrays per column keep stored patterns from changing when zSub is
                        // overwritten later; only the chosen event's slice is filled.
                        double[,,] z = new double[I, K, T];
                        double[,,] s = new double[I, K, T];
                        double[] w = new double[T];

                        for (int ii = 0; ii < I; ii++)
                            for (int kk = 0; kk < K; kk++)
                            {
                                z[ii, kk, whichsub] = zSub[ii, kk, whichsub];
                                s[ii, kk, whichsub] = sSub[ii, kk, whichsub];
                            }

                        w[whichsub] = wSub[whichsub];

                        Column col1 = GenerateNewColumn1(whichsub, z, s, w);
                        lambda1.Add(masterSolver.NumVar(col1, 0, 1));

                        LVz.Add(z);

                        // updatedelta reads this to apply a fixing only to columns of the fixed
                        // event.
                        LVevent.Add(whichsub); //for the resuming case

                        #endregion Update_Master_0
                    }

                    else if (whichsub == T)
                    {
                        optimal = false;
                        #region Update_Master_1

                        double[,] x = new double[I, K];

                        for (int ii = 0; ii < I; ii++)
                            for (int kk = 0; kk < K; kk++)
                                x[ii, kk] = xSub[ii, kk];

                        Column col1 = GenerateNewColumn2(x);
                        lambda2.Add(masterSolver.NumVar(col1, 0, 1));

                        LVx.Add(x);
                     
                        #endregion Update_Master_1
                    }
                    // Re-solving and refreshing duals here makes the next pass price against the
                    // enlarged master.
                    masterSolver.Solve();
                    GetChildState();



                    #region Recollecting dominant obj From Master Type 0
                    //set the value
                    GetDual();
                    UpdateSS1();
                    UpdateSS2();
                    #endregion Recollecting dominant obj From Master Type 0
                }
                
            }
            restore();
            
            MPobj = masterSolver.GetObjValue();
            
        }

        /// <summary>
        /// Checks the T event penalty columns and the budget penalty column; any value above
        /// 0.00001 means the master still uses a -1e6 column.
        /// </summary>
        bool GetChildState()
        {
            posArtificial.Clear();
            childStat = true;
            for (int t = 0; t < T; t++)
            {
                double value = masterSolver.GetValue(lambda1[t]);
                if (value > 0.00001)
                {
                    childStat = false;
                    posArtificial.Add(t);
                }
            }
            for (int N = 0; N < 1; N++)
            {
                double value = masterSolver.GetValue(lambda2[N]);
                if (value > 0.00001)
                {
                    childStat = false;
                    posArtificial.Add(N);
                }
            }
            return childStat;
            
        }

        /// <summary>
        /// Weights each generated event pattern by its master value and sums the results into Mz,
        /// starting at contVarNo to skip penalty columns; since a pattern is nonzero only in its
        /// own event slice, Mz[.,.,t] gathers event t's columns only. For example, with T=3,
        /// lambda1 positions 3 and 4 map to LVz[0] and LVz[1].
        /// </summary>
        void restore()
        {
            for (int t = 0; t < T; t++)
                for (int i = 0; i < I; i++)
                    for (int k = 0; k < K; k++)
                    {
                        Mz[i, k, t] = 0;
                        for (int alpha = contVarNo; alpha < lambda1.Count; alpha++)
                            Mz[i, k, t] = Mz[i, k, t] + masterSolver.GetValue(lambda1[alpha]) * LVz[alpha - contVarNo][i, k, t]; 
                    }
        }

        /// <summary>
        /// Creates every master row, then adds penalty columns so the equality rows can be met
        /// before any real column exists. It then solves once and seeds duals and reduced costs.
        /// </summary>
        void MasterConst()
        {
            Alpha_ik = new IRange[I, K];
            Gama_ike = new IRange[I, K, T];
            Mu_ike = new IRange[I, K, T];
            Nu_ike = new IRange[I, K, T];

            Epsilon_e = new IRange[T - 1];
            Beta_e = new IRange[T];
            Theta = new IRange[1];
            // Convexity row for installation columns: their weights sum to 1.
            Theta[0] = masterSolver.AddRange(1, 1);
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    Alpha_ik[i, k] = masterSolver.AddRange(double.MinValue, 0);
                    for (int t = 0; t < T; t++)
                    {
                        Gama_ike[i, k, t] = masterSolver.AddRange(double.MinValue, 0);
                        Mu_ike[i, k, t] = masterSolver.AddRange(double.MinValue, 0);
                        // Right-hand side BigM*T, while the other inequality rows are ≤ 0.
                        Nu_ike[i, k, t] = masterSolver.AddRange(double.MinValue, BigM * T);
                    }
                }
            for (int t = 0; t < T; t++)
            {
                // Convexity row per event: the weights of that event's columns sum to 1.
                Beta_e[t] = masterSolver.AddRange(1, 1);
                if (t < T - 1)
                    Epsilon_e[t] = masterSolver.AddRange(double.MinValue, 0);
            }
            
            //master *************
            contVarNo = 0;
            

            // Each penalty column has -1e6 in the objective and 1 in Beta_e[t], and contVarNo
            // counts them.
            for (int t = 0; t < T; t++)
            {
                Column col1 = masterSolver.Column(LifeTime, -1e+06);
                col1 = col1.And(masterSolver.Column(Beta_e[t], 1));
                lambda1.Add(masterSolver.NumVar(col1, 0, double.MaxValue));
                contVarNo++;
            }

            for (int N = 0; N < 1; N++)
            {
                Column col1 = masterSolver.Column(LifeTime, -1e+06);
                col1 = col1.And(masterSolver.Column(Theta[N], 1));
                lambda2.Add(masterSolver.NumVar(col1, 0, double.MaxValue));

            }
            //master *************

            masterSolver.Solve();
            GetDual();

            //set the value
            UpdateSS1();
            UpdateSS2();
        }

        /// <summary>
        /// Builds an event column from one pricing solution, placing each value in the rows
        /// described at the row fields.
        /// </summary>
        Column GenerateNewColumn1(
            int which,
            double[, ,] zSub,
            double[, ,] sSub,
            double[] wSub)
        {
            // The event's W counts directly toward LifeTime.
            Column col1 = masterSolver.Column(LifeTime, wSub[which]);

            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    col1 = col1.And(masterSolver.Column(Alpha_ik[i, k],
                                            sSub[i, k, which]));
                    col1 = col1.And(masterSolver.Column(Gama_ike[i, k, which],
                                            zSub[i, k, which]));
                }
            
            // Event t gives -W to Epsilon_e[t] and +W to Epsilon_e[t-1], so row t reads W(t+1) −
            // W(t) ≤ 0 with weights applied; the first and last events touch only one such row.
            if (which == 0)
                col1 = col1.And(masterSolver.Column(Epsilon_e[which], -wSub[which]));
            else if (which == T - 1)
                col1 = col1.And(masterSolver.Column(Epsilon_e[which - 1], wSub[which]));
            else
            {
                col1 = col1.And(masterSolver.Column(Epsilon_e[which], -wSub[which]));
                col1 = col1.And(masterSolver.Column(Epsilon_e[which - 1], wSub[which]));
            }

            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    // Mu rows from this event onward receive S − W.
                    for (int j = which; j < T; j++)
                    {
                        col1 = col1.And(masterSolver.Column(Mu_ike[i, k, j],
                            sSub[i, k, which] - wSub[which]));
                    }

                    // Nu rows up to and including this event receive S, and later Nu rows receive
                    // W.
                    for (int j = 0; j < which + 1; j++)
                    {
                        col1 = col1.And(masterSolver.Column(Nu_ike[i, k, j],
                            sSub[i, k, which]));
                    }

                    if (which != T - 1)
                        for (int j = which + 1; j < T; j++)
                        {
                            col1 = col1.And(masterSolver.Column(Nu_ike[i, k, j],
                                wSub[which]));
                        }
                }
            col1 = col1.And(masterSolver.Column(Beta_e[which], 1));
            return col1;
        }

        /// <summary>
        /// Installation column: 0 in the objective, -floor(E[k]/e[k])·x in each Alpha row, -x in
        /// the Gama row of every event, and 1 in Theta.
        /// </summary>
        Column GenerateNewColumn2(
            double[,] xSub)
        {

            Column col1 = masterSolver.Column(LifeTime, 0);
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    col1 = col1.And(masterSolver.Column(Alpha_ik[i, k],
                                                            -Math.Floor(E[k]/e[k]) * xSub[i, k]));
                    for (int t = 0; t < T; t++)
                        col1 = col1.And(masterSolver.Column(Gama_ike[i, k, t],
                                                            -xSub[i, k]));
                }

            col1 = col1.And(masterSolver.Column(Theta[0], 1));
            return col1;
        }
        /// <summary>
        /// Binary z plus nonnegative continuous S and W for one event model; names carry their
        /// indices.
        /// </summary>
        void SubProblemVaribles(int eNo)
        {
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    z_ike[i, k, eNo] = SubPrsE[eNo].NumVar(0, 1, NumVarType.Bool, "z(" + i + "," + k + "," + eNo
                                                                                 + ")");

                    S_ike[i, k, eNo] = SubPrsE[eNo].NumVar(0, double.MaxValue, NumVarType.Float, "S(" + i + "," + k + "," + eNo
                                                                                 + ")");
                }
            W_e[eNo] = SubPrsE[eNo].NumVar(0, double.MaxValue, NumVarType.Float,"W(" +eNo+")");
        }
        void SubProblemConst(int eNo)
        {
            //11^i a_ik^t z_ik <= d;
            for (int t = 0; t < I; t++)
            {
                ILinearNumExpr expr1 = SubPrsE[eNo].LinearNumExpr();
                for (int i = 0; i < I; i++)
                    for (int k = 0; k < K; k++)
                        expr1.AddTerm(-a[i, t, k], z_ike[i, k, eNo]);
                // Stored negated: -Σ a·z ≤ -d[t] is coverage Σ a·z ≥ d[t].
                equation1[t, eNo] = SubPrsE[eNo].AddRange(double.MinValue, expr1, -d[t]);
            }

            //12: S_ik <= W
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    ILinearNumExpr expr2 = SubPrsE[eNo].LinearNumExpr();


                    expr2.AddTerm(1, S_ike[i, k, eNo]);
                    expr2.AddTerm(-1, W_e[eNo]);
                    // Each S is capped by the event's W.
                    SubPrsE[eNo].AddRange(double.MinValue, expr2, 0);
                }

            //1
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    ILinearNumExpr expr3 = SubPrsE[eNo].LinearNumExpr();

                    expr3.AddTerm(1, S_ike[i, k, eNo]);

                    // S ≤ floor(E[k]/e[k])·z, so z=0 forces S=0; E=7 and e=2 allow S up to 3.
                    expr3.AddTerm(-Math.Floor(E[k]/e[k]), z_ike[i, k, eNo]);
                    SubPrsE[eNo].AddRange(double.MinValue, expr3, 0);
                }

            //2
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    ILinearNumExpr expr3 = SubPrsE[eNo].LinearNumExpr();

                    expr3.AddTerm(-1, S_ike[i, k, eNo]);

                    expr3.AddTerm(1, W_e[eNo]);
                    expr3.AddTerm(BigM, z_ike[i, k, eNo]);
                    // Rearranged, S ≥ W − BigM(1 − z): with z=1 it joins S ≤ W to force S = W, and
                    // with z=0 it only bounds W by BigM.
                    SubPrsE[eNo].AddRange(double.MinValue, expr3, BigM);
                }

            //3
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    ILinearNumExpr expr3 = SubPrsE[eNo].LinearNumExpr();

                    expr3.AddTerm(-1, S_ike[i, k, eNo]);
                    expr3.AddTerm(1, z_ike[i, k, eNo]);
                    // S ≥ z, so an active sensor has S of at least 1.
                    SubPrsE[eNo].AddRange(double.MinValue, expr3, 0);
                }

        }
        void SubProblemVaribles2()
        {
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    x_ik[i, k] = SubPr2[0].NumVar(0, 1, NumVarType.Bool, "x(" + i + "," + k + ")");
                }

        }
        /// <summary>
        /// Single knapsack row: Σ over i,k of c[k]·x ≤ B.
        /// </summary>
        void SubProblemConst2()
        {
            //14: B ≥ ∑_i ∑_k cixik
            ILinearNumExpr expr4 = SubPr2[0].LinearNumExpr();
            for (int k = 0; k < K; k++)
                for (int i = 0; i < I; i++)
                    expr4.AddTerm(c[k], x_ik[i, k]);
            SubPr2[0].AddRange(double.MinValue, expr4, B);

        }

        /// <summary>
        /// Each event objective mirrors GenerateNewColumn1 row by row, so its value is the column's
        /// dual price minus its LifeTime coefficient; the Beta dual is added later in optalg.
        /// </summary>
        void UpdateSS1()
        {
            reducedCostsE.Clear();

            for (int eNo = 0; eNo < T; eNo++)
            {
                ILinearNumExpr obj = SubPrsE[eNo].LinearNumExpr();
                for (int i = 0; i < I; i++)
                    for (int k = 0; k < K; k++)
                    {
                        obj.AddTerm(alpha_ik[i, k], S_ike[i, k, eNo]);
                        obj.AddTerm(gama_ike[i, k, eNo], z_ike[i, k, eNo]);
                        for (int j = eNo; j < T; j++)
                        {
                            obj.AddTerm(mu_ike[i, k, j], S_ike[i, k, eNo]);
                            obj.AddTerm(-mu_ike[i, k, j], W_e[eNo]);
                        }
                        if (eNo != T - 1)
                            for (int j = eNo; j < T - 1; j++)
                            {
                                // Index j+1 covers Nu rows after this event, matching the W
                                // entries of the column.
                                obj.AddTerm(nu_ike[i, k, j + 1], W_e[eNo]);
                            }
                        for (int j = 0; j < eNo + 1; j++)
                        {
                            obj.AddTerm(nu_ike[i, k, j], S_ike[i, k, eNo]);
                        }
                        
                    }
                // -1 is the column's LifeTime coefficient W, moved into the minimized objective.
                obj.AddTerm(-1, W_e[eNo]);
                if (eNo == 0)
                    obj.AddTerm(-epsilon_e[eNo], W_e[eNo]);
                else if (eNo == T - 1)
                    obj.AddTerm(epsilon_e[eNo - 1], W_e[eNo]);
                else
                {
                    obj.AddTerm(-epsilon_e[eNo], W_e[eNo]);
                    obj.AddTerm(epsilon_e[eNo - 1], W_e[eNo]);
                }

                reducedCostsE.Add(obj);
            }
        }

        /// <summary>
        /// Mirrors GenerateNewColumn2; its objective coefficient is 0, and optalg adds the Theta
        /// dual.
        /// </summary>
        void UpdateSS2()
        {
            reducedCosts2.Clear();
            ILinearNumExpr obj = SubPr2[0].LinearNumExpr();
            for(int i = 0; i< I; i++)
            for (int k = 0; k < K; k++)
            {
                obj.AddTerm(-alpha_ik[i, k] * Math.Floor(E[k]/e[k]), x_ik[i, k]);

                for (int t = 0; t < T; t++)
                {
                    obj.AddTerm(-gama_ike[i, k, t], x_ik[i, k]);
                }
            }

            reducedCosts2.Add(obj);
        }

        /// <summary>
        /// Copies every master row dual into the arrays that the pricing objectives and the optalg
        /// test read.
        /// </summary>
        void GetDual()
        {
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                {
                    alpha_ik[i, k] = masterSolver.GetDual(Alpha_ik[i, k]);
                    for (int t = 0; t < T; t++)
                    {
                        gama_ike[i, k, t] = masterSolver.GetDual(Gama_ike[i, k, t]);
                        mu_ike[i, k, t] = masterSolver.GetDual(Mu_ike[i, k, t]);
                        nu_ike[i, k, t] = masterSolver.GetDual(Nu_ike[i, k, t]);

                    }
                }

            for (int t = 0; t < T; t++)
            {
                beta_e[t] = masterSolver.GetDual(Beta_e[t]);
                if (t != T - 1)
                    epsilon_e[t] = masterSolver.GetDual(Epsilon_e[t]);
            }

            for (int i = 0; i < 1; i++)
            {
                theta[i] = masterSolver.GetDual(Theta[i]);
            }
        }

        /// <summary>
        /// Re-solves the master under the bounds set by updatedelta, refreshes duals and reduced
        /// costs and continues column generation. It then clears childStat if any penalty column
        /// stays above 0.00001.
        /// </summary>
        public void childinitiate()
        {
            masterSolver.Solve();
            childStat = true;
            if (childStat == true)
            {
                GetDual();
                UpdateSS1();
                UpdateSS2();
                optalg();

                //cal childstat value
                for (int t = 0; t < T; t++)
                {
                    double value = masterSolver.GetValue(lambda1[t]);
                    if (value > 0.00001)
                        childStat = false;
                }

                double value1 = masterSolver.GetValue(lambda2[0]);
                if (value1 > 0.00001)
                    childStat = false;
            }

        }

        /// <summary>
        /// Writes val into the caller's bz at (ii,kk,tt) and keeps that same array. First resets
        /// every generated event column and every z to [0,1], so only bz's fixings apply. For each
        /// fixed entry, generated columns of that event with a different stored z get UB 0, and z
        /// itself is fixed. For example, bz[1,0,2]=0 bans every event-2 column having z[1,0,2]=1
        /// and sets z[1,0,2].UB=0.
        /// </summary>
        public void updatedelta(int[,,] bz, double bestObj, int ii, int kk, int tt, int val)
        {
            this.bestObj = bestObj;
            this.bz = bz;
            bz[ii, kk, tt] = val; 
            for (int alpha = contVarNo; alpha < lambda1.Count; alpha++)
            {
                lambda1[alpha].LB = 0;
                lambda1[alpha].UB = 1;
            }
            for (int i = 0; i < I; i++)
                for (int k = 0; k < K; k++)
                    for (int t = 0; t < T; t++)
                    {
                        z_ike[i, k, t].LB = 0;
                        z_ike[i, k, t].UB = 1;


                        if (bz[i, k, t] != -1)
                        {
                            double value = bz[i, k, t];
                            for (int alpha = contVarNo; alpha < lambda1.Count; alpha++)
                            {
                                if (LVz[alpha - contVarNo][i, k, t] != value && LVevent[alpha - contVarNo] == t)
                                    lambda1[alpha].UB = 0;
                            }
                            if (value == 0)
                                z_ike[i, k, t].UB = 0;
                            else if (value == 1)
                                z_ike[i, k, t].LB = 1;
                        }
                    }
        }

        public double getMPobj()
        {
            return MPobj;
        }


        /// <summary>
        /// Returns the array that restore refills, not a copy.
        /// </summary>
        public double[,,] getMz()
        {
            return Mz;
        }

        public int[,,] getbdelta()
        {
            return bz;
        }


        public double getLB() {
            // This returns upperbound, which starts at double.MaxValue and is never changed.
            return upperbound;
        }

        /// <summary>
        /// Master objective minus, over all T+1 models, (ObjValue + convexity dual); keeps the
        /// smaller of that and Lower, then rounds to 4 decimals before flooring so 42.99996 becomes
        /// 43, not 42.
        /// </summary>
        double CalculateLowerBound(double Lower) 
        {
            double LocalLower = 0;
            double sumSsP = 0;
            for (int i = 0; i < T; i++)
                sumSsP = sumSsP - SubPrsE[i].ObjValue - beta_e[i];
            for (int i = 0; i < 1; i++)
                sumSsP = sumSsP - SubPr2[i].ObjValue - theta[i];

            LocalLower = sumSsP + masterSolver.ObjValue;
            if (Lower > LocalLower)
                Lower = LocalLower;
            Lower = Math.Round(Lower, 4);
            Lower = Math.Floor(Lower);
            return Lower;
        }

        /// <summary>
        /// Builds a separate binary model minimizing Σ c[j]·x under the same coverage rows as the
        /// event models, and stores the optimum in budgetLB.
        /// </summary>
        double CalculateBudgetLB()
        {
            Cplex ShortestPath = new Cplex();

            IObjective Shortest;
            INumVar[,] x = new INumVar[I, K];
            IRange[] BudgetC;

            for (int i = 0; i < I; i++)
                for (int j = 0; j < K; j++)
                    x[i, j] = ShortestPath.NumVar(0, 1, NumVarType.Bool, "x(" + i + "," + j + ")");

            BudgetC = new IRange[I];
            for (int t = 0; t < I; t++)
            {
                ILinearNumExpr exprS = ShortestPath.LinearNumExpr();
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < K; j++)
                        exprS.AddTerm(-a[i, t, j], x[i, j]);
                BudgetC[t] = ShortestPath.AddRange(double.MinValue, exprS, -d[t]);
            }
            ILinearNumExpr exprSh = ShortestPath.LinearNumExpr();
            for (int i = 0; i < I; i++)
                for (int j = 0; j < K; j++)
                    exprSh.AddTerm(c[j], x[i, j]);
            Shortest = ShortestPath.AddMinimize(exprSh, "Shortest path objective");
            ShortestPath.Solve();
            budgetLB = ShortestPath.ObjValue;
            return budgetLB;
        }

        /// <summary>
        /// Same covering model as CalculateBudgetLB but weighted by e[j], with the optimum stored
        /// in energyLB.
        /// </summary>
        double CalculateEnergyLB()
        {
            Cplex ShortestPath = new Cplex();

            IObjective Shortest;
            INumVar[,] x = new INumVar[I, K];
            IRange[] BudgetC;
            //create decision variable
            for (int i = 0; i < I; i++)
                for (int j = 0; j < K; j++)
                    x[i, j] = ShortestPath.NumVar(0, 1, NumVarType.Bool, "x(" + i + "," + j + ")");

            //budget constraints
            BudgetC = new IRange[I];
            for (int t = 0; t < I; t++)
            {
                ILinearNumExpr exprS = ShortestPath.LinearNumExpr();
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < K; j++)
                        exprS.AddTerm(-a[i, t, j], x[i, j]);
                BudgetC[t] = ShortestPath.AddRange(double.MinValue, exprS, -d[t]);
            }

            //objective function
            ILinearNumExpr exprSh = ShortestPath.LinearNumExpr();
            for (int i = 0; i < I; i++)
                for (int j = 0; j < K; j++)
                    exprSh.AddTerm(e[j], x[i, j]);
            Shortest = ShortestPath.AddMinimize(exprSh, "Shortest path objective");
            ShortestPath.Solve();

            //store the lower bound for energy dimension
            energyLB = ShortestPath.ObjValue;

            //return the lower bound for energy dimension
            return energyLB;
        }
        
    }
}
