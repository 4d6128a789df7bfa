/*
 * Loads a sensor-placement instance from instance.txt in the working directory into public arrays:
 * counts, per-type values, per-point quality, three budgets and a flattened cover table. SetPoints
 * must run before any array is read, since every array is allocated there.
 */
using System;
using System.IO;


namespace CG_SN
{
    class SetInstance
    {
        public int noEvent = 3;

        public int noTypeSensor;

        public int noPoints;

        public int[] Quality;

        public double[] Energy;

        public double[] energy;

        public double[] cost;

        public double[] Budget;

        public int limitBudget = 0;

        public double B;

        public int[, ,] cover;

        public int M1 = 100;

        public void SetPoints()
        {

            string[] lines = System.IO.File.ReadAllLines("instance.txt");

            noTypeSensor = Int32.Parse(lines[0]);

            noPoints = Int32.Parse(lines[1]);
            Quality = new int[noPoints];
            Energy = new double[noTypeSensor];
            energy = new double[noTypeSensor];
            cost = new double[noTypeSensor];
            // Exactly three budget values are read, and limitBudget picks which one becomes B, so
            // with its default of 0 the first value on the seventh line is used.
            Budget = new double[3];

            cover = new int[noPoints, noPoints, noTypeSensor];

            // Each of these three lines needs at least noTypeSensor space-separated values; a
            // double space yields an empty token, which Double.Parse rejects.
            string[] lineValues1 = lines[2].Split(' ');
            string[] lineValues2 = lines[3].Split(' ');
            string[] lineValues3 = lines[4].Split(' ');
            for (int i = 0; i < noTypeSensor; i++)
            {
                cost[i] = Double.Parse(lineValues1[i]);
                energy[i] = Double.Parse(lineValues2[i]);
                Energy[i] = Double.Parse(lineValues3[i]);
            }
            string[] lineValues4 = lines[5].Split(' ');
            for (int j = 0; j < noPoints; j++)
            {
                
                Quality[j] = Int32.Parse(lineValues4[j]);
                
            }

            string[] lineValues5 = lines[6].Split(' ');
            for (int j = 0; j < 3; j++)
            {

                Budget[j] = Double.Parse(lineValues5[j]);

            }
            B =  Budget[limitBudget];
            int a = 0;
            // The cover line is read with k varying fastest, then j, then i: for 2 points and 2
            // types, entry [1,0,1] is token 1*4+0*2+1 = 5.
            string[] lineValues6 = lines[7].Split(' ');
            for (int i = 0; i < noPoints; i++)
            {
                for (int j = 0; j < noPoints; j++)
                {
                    for (int k = 0; k < noTypeSensor; k++)
                    {
                        cover[i, j, k] = Int32.Parse(lineValues6[a]);
                        a++;
                    }
                }
            }
        }
        
    }
}
