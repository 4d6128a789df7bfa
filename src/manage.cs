/*
 * Runs a best-first branch-and-bound over a three-index 0/1 array z[i,k,t], using an ALG object
 * for each node's relaxed objective and solution, and writes bounds and timing to results.txt.
 * Open nodes live in three parallel lists (objective, fixing pattern with -1 free and 0 or 1
 * fixed, and relaxed z), kept in descending objective order so index 0 is expanded next. Each pass
 * branches the front node on its entry nearest 0.5, inserts children in order or records an
 * integral one as incumbent, then drops the front. A greedy heuristic on the front node's fixing
 * pattern can also raise the incumbent bestobj.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;


namespace CG_SN
{
    class manage
    {
        public double LB;
        /// <summary>
        /// Indices of the entry the front node branches on; all three stay -1 when selectikt finds
        /// no fractional entry.
        /// </summary>
        int si, sk, st;
        int I, K, T, fi, fk, ft;
        int iteration = 0;
        int BigM;
        double B;
        double[] c, E, e;
        int[] d;
        int[, ,] a;
        /// <summary>
        /// realz, treez and objtree are parallel: one index names one open node's relaxed z, fixing
        /// pattern and objective, so every insert or removal must touch all three.
        /// </summary>
        List<double[, ,]> realz = new List<double[, ,]>();

        public double bestobj;
        /// <summary>
        /// z holds the rounded relaxation being examined and is overwritten by both getzzero and
        /// IsFractional; bestz holds the incumbent as 0/1 values.
        /// </summary>
        double[, ,] z, bestz;
        List<int[, ,]> treez;
        List<double> objtree = new List<double>() { };
        ALG alg;

        bool satisfyStat = false;
        /// <summary>
        /// Shared by InitialSolution and CalculateUB: COST is the summed price of sensors bought so
        /// far, OBJECTIVE the running heuristic value.
        /// </summary>
        double OBJECTIVE = 0, COST = 0;
        TimeSpan unit;


        double[, ,] s_ikt, z_ikt;
        /// <summary>
        /// x_ik marks type k as bought at i, so its price is paid once across all events; z_ikt is
        /// the heuristic's working copy of the fixing pattern; s_ikt is the life a sensor uses in
        /// an event, subtracted in Calculate_g_ikt.
        /// </summary>
        double[,] p_ikt, r_ikt, g_ikt, x_ik;
        /// <summary>
        /// u_j is the unmet demand per point for the event being processed; energyMin is the
        /// smallest remaining life among sensors active in each event.
        /// </summary>
        double[] u_j, energyMin;

        public manage(int I, int K, int T, double B, double[] c, double[] E, double[] e, int[] d, int[, ,] a, int BigM)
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

            s_ikt = new double[I, K, T];
            z_ikt = new double[I, K, T];
            g_ikt = new double[I, K];
            p_ikt = new double[I, K];
            r_ikt = new double[I, K];
            u_j = new double[I];
            x_ik = new double[I, K];
            energyMin = new double[T];

            z = new double[I, K, T];
            bestz = new double[I, K, T];
            treez = new List<int[, ,]>();

            // The constructor runs the whole search, so getw and getz return results as soon as
            // construction finishes.
            optimize();

        }

        private void optimize()
        {
            // StreamWriter creates or overwrites results.txt; it is closed only after the search
            // loop ends.
            StreamWriter file = new StreamWriter("results.txt");
            DateTime startingDateTime = DateTime.Now;
            // Starting at double.MinValue lets any found value become the incumbent.
            bestobj = double.MinValue;

            alg = new ALG(I, K, T, B, c, E, e, d, a, BigM, bestobj);
            alg.initiate();


            DateTime endingTime = DateTime.Now;
            unit = endingTime.Subtract(startingDateTime);

            // If childStat is false no node is stored, the loop below never runs, and bestobj is
            // reported still at double.MinValue.
            if (alg.childStat)
            {
                objtree.Add(alg.getMPobj());
                treez.Add(initiatebz());
                realz.Add(alg.getMz());
            }

            if (treez.Count >= 1)
            {
                // CalculateUB ends by negating OBJECTIVE, so this sign flip restores the
                // orientation used by bestobj.
                double initialSolution = -UBHeuristic();
                if (initialSolution > bestobj) bestobj = initialSolution;
            }
            file.WriteLine("Initial Feasible Solution=" + bestobj);

            int loopCount = 0;
            // Runs until no open node remains or the elapsed time, measured at the end of each
            // pass, reaches 10800 seconds.
            while (objtree.Count != 0 && unit.TotalSeconds < 10800)
            {

                // getzzero must run before selectikt, since IsFractional leaves z holding a
                // child's values from the previous pass.
                getzzero(realz);
                selectikt();
                if (loopCount == 0)
                {
                    file.WriteLine("Initial Upper Bound=" + objtree[0]);
                    DateTime endingTime2 = DateTime.Now;
                    unit = endingTime2.Subtract(startingDateTime);
                    file.WriteLine("Initial CPU=" + unit.TotalSeconds);
                }
                loopCount++;

                // A branching entry exists exactly when the indices do not sum to -3, and a node
                // is expanded only if its objective beats the incumbent.
                if (si + sk + st != -3 & objtree[0] > bestobj)
                {

                    if (objtree[0] > bestobj) LB = objtree[0];

                    // The entry's current fixing decides the children: -1 gives both branches, 0
                    // only the 0 branch and 1 only the 1 branch.
                    int maxdelta = treez[0][si, sk, st];

                    if (maxdelta != 1)
                    {
                        alg.updatedelta(treez[0], bestobj, si, sk, st, 0);
                        alg.childinitiate();
                        int objsz = objtree.Count();

                        // A child is kept only if ALG reports childStat and the ceiling of its
                        // objective exceeds the incumbent; with bestobj 12, an objective of 11.2
                        // rounds up to 12 and is dropped.
                        if (Math.Ceiling(alg.getMPobj()) > bestobj && alg.childStat)
                        {
                            // A -1000000 sentinel at the end ensures the scan finds a slot for any
                            // larger objective, and starting at 1 keeps the expanded node at index
                            // 0. With [50, 40, 30] and a child of 35, the sentinel gives [50, 40,
                            // 30, -1000000], x = 2 is the first smaller value, and after insertion
                            // and sentinel removal the list is [50, 40, 35, 30].
                            objtree.Insert(objsz, -1000000);


                            for (int x = 1; x < objsz + 1; x++)
                            {
                                if (alg.getMPobj() > objtree[x])
                                {
                                    // The relaxed solution is copied into a new array so the
                                    // stored node does not share the array returned by getMz.
                                    double[,,] zHat = new double[I, K, T];
                                    double[,,] zMaster = alg.getMz();

                                    for (int i = 0; i < I; i++)
                                    {
                                        for (int k = 0; k < K; k++)
                                        {
                                            for (int t = 0; t < T; t++)
                                            {
                                                zHat[i, k, t] = zMaster[i, k, t];
                                            }

                                        }
                                    }
                                    // An integral child that beats the incumbent replaces it and
                                    // is not queued; any other child is queued at position x.
                                    if (!IsFractional(zHat) & alg.getMPobj() > bestobj)
                                    {
                                        bestobj = Math.Round(alg.getMPobj(),4);
                                        equatebestz(zHat);
                                        // Setting x past the bound ends the scan after the first
                                        // placement.
                                        x = objsz + 1;
                                    }
                                    else
                                    {
                                        int[,,] bdelta = alg.getbdelta();
                                        int[,,] btreez = new int[I, K, T];

                                        for (int i = 0; i < I; i++)
                                        {
                                            for (int k = 0; k < K; k++)
                                            {
                                                for (int t = 0; t < T; t++)
                                                {
                                                    btreez[i, k, t] = bdelta[i, k, t];
                                                }

                                            }
                                        }
                                        treez.Insert(x, btreez);
                                        objtree.Insert(x, Math.Round(alg.getMPobj(), 4));
                                        realz.Insert(x, zHat);

                                        x = objsz + 1;


                                    }

                                }
                            }
                            // Removes the sentinel, which is still last whether or not a child was
                            // inserted.
                            objtree.RemoveAt(objtree.Count() - 1);
                        }
                    }

                    // The 1 branch repeats the filtering, sentinel and ordered insertion of the 0
                    // branch, measured against the incumbent as the 0 branch left it; treez[0] is
                    // still the expanded node because insertion never uses index 0.
                    if (maxdelta != 0)
                    {
                        alg.updatedelta(treez[0], bestobj, si, sk, st, 1);
                        alg.childinitiate();
                        int objsz = objtree.Count();
                        if (Math.Ceiling(alg.getMPobj()) > bestobj && alg.childStat)
                        {
                            objtree.Insert(objsz, -1000000);

                            for (int x = 1; x < objsz + 1; x++)
                            {
                                if (alg.getMPobj() > objtree[x])
                                {

                                    double[,,] zHat = new double[I, K, T];
                                    double[,,] zMaster = alg.getMz();

                                    for (int i = 0; i < I; i++)
                                    {
                                        for (int k = 0; k < K; k++)
                                        {
                                            for (int t = 0; t < T; t++)
                                            {
                                                zHat[i, k, t] = zMaster[i, k, t];
                                            }

                                        }
                                    }
                                    if (!IsFractional(zHat) & alg.getMPobj() > bestobj)
                                    {
                                        bestobj = Math.Round(alg.getMPobj(), 4);
                                        equatebestz(zHat);
                                        x = objsz + 1;
                                    }
                                    else
                                    {
                                        int[,,] bdelta = alg.getbdelta();
                                        int[,,] btreez = new int[I, K, T];

                                        for (int i = 0; i < I; i++)
                                        {
                                            for (int k = 0; k < K; k++)
                                            {
                                                for (int t = 0; t < T; t++)
                                                {
                                                    btreez[i, k, t] = bdelta[i, k, t];
                                                }

                                            }
                                        }

                                        treez.Insert(x, btreez);
                                        objtree.Insert(x, Math.Round(alg.getMPobj(), 4));
                                        realz.Insert(x, zHat);

                                        x = objsz + 1;
                                    }

                                }
                            }
                            objtree.RemoveAt(objtree.Count() - 1);
                        }
                    }
                }
                // A front node with no fractional z that beats the incumbent becomes the new best
                // solution, as an integral child does; only the root reaches the front so.
                else if (objtree[0] > bestobj)
                {
                    bestobj = Math.Round(objtree[0], 4);
                    equatebestz(realz[0]);
                }

                // The expanded node is dropped from all three lists together, so the next front is
                // the highest remaining objective.
                treez.Remove(treez[0]);
                objtree.Remove(objtree[0]);
                realz.Remove(realz[0]);

                // The heuristic is rerun on the new front node's fixing pattern and may raise the
                // incumbent.
                if(treez.Count >= 1)
                {
                    double currSoln = -UBHeuristic();
                    if (currSoln > bestobj) bestobj = currSoln;
                }

                DateTime timeCheck = DateTime.Now;
                unit = timeCheck.Subtract(startingDateTime);
            }

            file.WriteLine("Total CPU=" + Math.Round(unit.TotalSeconds, 4));

            // With open nodes left the search stopped on time, so the front objective is reported
            // as the bound; an empty list means the search finished.
            if (objtree.Count > 0)
            { 
                file.WriteLine("Final Upper Bound=" + Math.Round(objtree[0], 4));
                file.WriteLine("Best feasible =" + Math.Round(bestobj, 4));
            }
            else if(objtree.Count == 0)
                file.WriteLine("Optimal Solution =" + Math.Round(bestobj, 4));
            file.Close();

            Console.WriteLine();

        }

        /// <summary>
        /// Picks the entry of z closest to 0.5 within 0.4999: values 0.3 and 0.6 are 0.2 and 0.1
        /// away, so 0.6 wins. Rounded 0 or 1 entries are 0.5 away and never chosen, and on ties the
        /// first in i, k, t order stays because the test is strict.
        /// </summary>
        private void selectikt()
        {
            si = -1;
            sk = -1;
            st = -1;
            double f;
            double min;
            min = 0.4999;
            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    for (int t = 0; t < T; t++)
                    {
                        f = Math.Abs(z[i, k, t] - 0.5);
                        if (f < min)
                        {
                            min = f;
                            si = i;
                            sk = k;
                            st = t;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds zMaster into the shared z, snapping values within 0.0001 of 0 or 1, and returns
        /// true if any entry remains strictly between 0 and 1; it also sets fi, fk and ft to 0.
        /// </summary>
        private bool IsFractional(double[,,] zMaster)
        {
            fi = -1;
            fk = -1;
            ft = -1;
            bool frac = false;
            double diff = 0;

            while (fi + fk + ft == -3)
            {

                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        for (int t = 0; t < T; t++)
                        {
                            double x = zMaster[i, k, t];
                            if (x > 0.9999) z[i, k, t] = 1;
                            else if (x < 0.0001) z[i, k, t] = 0;
                            else z[i, k, t] = x;
                            diff = Math.Abs(z[i, k, t] - 1);
                            if ((diff != 1) & (diff != 0))
                            {
                                frac = true;
                                fi = 0;
                                fk = 0;
                                ft = 0;
                            }
                        }
                    }
                }
                fi = 0;
                fk = 0;
                ft = 0;
            }
            return frac;
        }


        /// <summary>
        /// Stores the incumbent as 0/1 values: entries above 0.9999 become 1 and every other entry,
        /// fractional ones included, becomes 0.
        /// </summary>
        private void equatebestz(double[,,] zMaster)
        {
            for (int t = 0; t < T; t++)
            {
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        bestz[i, k, t] = 0;
                        double x = zMaster[i, k, t];
                        if (x > 0.9999) bestz[i, k, t] = 1;
                        else if (x < 0.0001) bestz[i, k, t] = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Builds a fixing pattern with every entry -1, which branching and the heuristic treat as
        /// not yet fixed.
        /// </summary>
        private int[, ,] initiatebz()
        {
            int[, ,] bz = new int[I, K, T];

            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    for (int t = 0; t < T; t++)
                    {
                        bz[i, k, t] = -1;

                    }
                }
            }
            return bz;
        }


        /// <summary>
        /// Rounds the front node's relaxed solution into the field z with the same 0.0001 tolerance
        /// as IsFractional; callers use the field, and the returned reference is z itself.
        /// </summary>
        private double[, ,] getzzero(List<double[, ,]> realz)
        {
            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    for (int t = 0; t < T; t++)
                    {

                        double x = realz[0][i, k, t];
                        if (x > 0.9999) z[i, k, t] = 1;
                        else if (x < 0.0001) z[i, k, t] = 0;
                        else z[i, k, t] = x;

                    }
                }
            }
            return z;
        }

        public double getw()
        {
            return bestobj;
        }

        public double[, ,] getz()
        {
            return bestz;
        }

        /// <summary>
        /// InitialSolution must run first: it resets and fills COST, OBJECTIVE, x_ik, s_ikt,
        /// energyMin and z_ikt, which CalculateUB then extends greedily.
        /// </summary>
        private double UBHeuristic()
        {
            InitialSolution();
            CalculateUB();
            return OBJECTIVE;
        }
        private void InitialSolution()
        {
            OBJECTIVE = 0;
            COST = 0;
            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    x_ik[i, k] = 0;
                    for (int t = 0; t < T; t++)
                    {
                        s_ikt[i, k, t] = 0;
                        energyMin[t] = 1000000;
                    }
                }
            }
            // Turns false if any event leaves demand uncovered using only the sensors the front
            // node fixes to 1.
            bool feasiblityStatus = true;

            for (int t = 0; t < T; t++)
            {
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        // z_ikt copies the front node's pattern, so -1, 0 and 1 keep their free or
                        // fixed meaning in the heuristic.
                        z_ikt[i, k, t] = treez[0][i, k, t];
                        if (z_ikt[i, k, t] == 1)
                        {
                            if (x_ik[i, k] != 1)
                            {
                                x_ik[i, k] = 1;
                                COST += c[k];
                            }
                            // Life of a type is floor(E/e): with E 10 and e 3 it is 3, and
                            // energyMin[t] keeps the smallest such value among sensors fixed to 1
                            // in event t.
                            if (energyMin[t] > Math.Floor(E[k] / e[k]))
                            {
                                energyMin[t] = Math.Floor(E[k] / e[k]);
                            }
                        }

                    }
                }
                Calculate_u_j(t);
                SensorSatisfy(u_j);
                if (!satisfyStat) feasiblityStatus = false;
            }

            // Only a covering, in-budget fixing contributes the sum of energyMin; otherwise
            // OBJECTIVE stays at the 0 set above before CalculateUB adds to it.
            if (feasiblityStatus && COST <= B)
            {
                for (int t = 0; t < T; t++)
                {
                    OBJECTIVE += energyMin[t];
                }
            }
            else if (feasiblityStatus && COST > B)
            {
                OBJECTIVE = 0;
            }
        }
        /// <summary>
        /// Sets u_j to each point's demand minus a[i,j,k] for every sensor fixed to 1 in event eNo,
        /// clamped at 0; free -1 entries are skipped so they never reduce demand. Demand 3 with two
        /// covering sensors leaves 1.
        /// </summary>
        private void Calculate_u_j(int eNo)
        {
            double[] sum_point_qiAij = new double[I];
            for (int j = 0; j < I; j++)
            {
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {

                        if (z_ikt[i, k, eNo] != -1)
                            sum_point_qiAij[j] = sum_point_qiAij[j] + a[i, j, k] * z_ikt[i, k, eNo];
                    }
                }
                u_j[j] = d[j] - sum_point_qiAij[j];
                if (u_j[j] < 0) u_j[j] = 0;
            }
        }
        /// <summary>
        /// Remaining life of a sensor is floor(E/e) minus the lifetime it already served in
        /// earlier events.
        /// </summary>
        private void Calculate_g_ikt(int eNo)
        {
            double[,] sum_s_ikt = new double[I, K];
            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    for (int t = 0; t < eNo; t++)
                    {
                        sum_s_ikt[i, k] = sum_s_ikt[i, k] + s_ikt[i, k, t];
                    }
                    g_ikt[i, k] = Math.Floor(E[k] / e[k]) - sum_s_ikt[i, k];
                }
            }
        }


        /// <summary>
        /// For each (i, k), p is the remaining demand it covers times its remaining life g_ikt, and
        /// r divides p by c[k]: covering points with unmet demand 1 and 2 at life 4 gives p = 12,
        /// and at price 6, r = 2. g_ikt and u_j must be current before the call.
        /// </summary>
        private void Calculate_r_ikt(int eNo)
        {
            double[,] sum_point_qi = new double[I, K];
            for (int i = 0; i < I; i++)
            {
                for (int k = 0; k < K; k++)
                {
                    for (int j = 0; j < I; j++)
                    {
                        sum_point_qi[i, k] = sum_point_qi[i, k] + a[i, j, k] * u_j[j];
                    }
                    r_ikt[i, k] = sum_point_qi[i, k] * g_ikt[i, k] / c[k];
                    p_ikt[i, k] = sum_point_qi[i, k] * g_ikt[i, k];
                }
            }
        }

        /// <summary>
        /// For each event, adds sensors greedily until demand is met: first the free entry with the
        /// largest p among sensors already bought, which costs nothing more, and only when none
        /// scores above 0 the free entry with the largest r. A pick within budget is fixed to 1;
        /// one exceeding B is fixed to 0 and refunded. Each pass fixes one free entry, so the loop
        /// ends when demand is met or no free entry scores above 0.
        /// </summary>
        private void CalculateUB()
        {

            for (int eNo = 0; eNo < T; eNo++)
            {
                Calculate_u_j(eNo);
                SensorSatisfy(u_j);

                while (!satisfyStat)
                {

                    Calculate_g_ikt(eNo);
                    Calculate_r_ikt(eNo);
                    double max = 0;
                    int maxi = 0, maxk = 0;
                    for (int i = 0; i < I; i++)
                    {
                        for (int k = 0; k < K; k++)
                        {
                            if (p_ikt[i, k] > max && (z_ikt[i, k, eNo] != 1) && (z_ikt[i, k, eNo] != 0) && x_ik[i, k] > 0)
                            {
                                max = p_ikt[i, k];
                                maxi = i;
                                maxk = k;
                            }
                        }
                    }


                    if (max <= 0)
                    {
                        for (int i = 0; i < I; i++)
                        {
                            for (int k = 0; k < K; k++)
                            {
                                if (r_ikt[i, k] > max && (z_ikt[i, k, eNo] != 1) && (z_ikt[i, k, eNo] != 0))
                                {
                                    max = r_ikt[i, k];
                                    maxi = i;
                                    maxk = k;


                                }
                            }
                        }
                    }
                    if (max > 0)
                    {
                        // COST is raised before the budget test so the check includes this
                        // sensor's price.
                        if (x_ik[maxi, maxk] == 0) COST += c[maxk];

                        SensorSatisfy(u_j);
                        if (COST <= B && !satisfyStat)
                        {
                            z_ikt[maxi, maxk, eNo] = 1;
                            x_ik[maxi, maxk] = 1;
                            if (energyMin[eNo] > Math.Floor(g_ikt[maxi, maxk]))
                            {
                                energyMin[eNo] = Math.Floor(g_ikt[maxi, maxk]);
                            }
                        }
                        else if (COST > B)
                        {
                            z_ikt[maxi, maxk, eNo] = 0;
                            COST -= c[maxk];
                        }
                        Calculate_u_j(eNo);
                        SensorSatisfy(u_j);

                        iteration++;

                        // Once the event is covered, its energyMin drops to the smallest remaining
                        // life among its active sensors, not below 0, and each active sensor is
                        // charged that amount in s_ikt.
                        if (satisfyStat)
                        {
                            for (int i = 0; i < I; i++)
                            {
                                for (int k = 0; k < K; k++)
                                {
                                    if (z_ikt[i, k, eNo] == 1)
                                    {
                                        if (energyMin[eNo] > g_ikt[i, k]) energyMin[eNo] = g_ikt[i, k];
                                        if (energyMin[eNo] < 0) energyMin[eNo] = 0;
                                    }
                                }
                            }


                            for (int i = 0; i < I; i++)
                            {
                                for (int k = 0; k < K; k++)
                                {
                                    if (z_ikt[i, k, eNo] == 1) s_ikt[i, k, eNo] = energyMin[eNo];
                                }
                            }

                        }
                    }
                    else
                        satisfyStat = true;


                }
            }

            // Adds, for each event, the s_ikt of only the first positive entry in i, k order,
            // since setting i and k to their bounds leaves both loops; active sensors in one event
            // share one value, so two sensors at 5 add 5.
            for (int eNo = 0; eNo < T; eNo++)
            {
                for (int i = 0; i < I; i++)
                {
                    for (int k = 0; k < K; k++)
                    {
                        if (s_ikt[i, k, eNo] > 0)
                        {
                            OBJECTIVE = OBJECTIVE + s_ikt[i, k, eNo];
                            i = I;
                            k = K;
                        }
                    }
                }
            }
            OBJECTIVE = -OBJECTIVE;
        }


        /// <summary>
        /// Sets the shared satisfyStat to true only when no point has demand above 0, stopping at
        /// the first uncovered point; callers read the field rather than the return value.
        /// </summary>
        private bool SensorSatisfy(double[] u)
        {

            satisfyStat = true;
            for (int j = 0; j < I; j++)
            {
                if (u[j] > 0)
                {
                    satisfyStat = false;
                    j = I;

                }
            }
            return satisfyStat;
        }

    }
}
