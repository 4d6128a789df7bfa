/*
 * Loads a problem instance through SetInstance, copies its sizes, budget, costs, energies,
 * qualities and cover table into locals, and passes them all to the manage constructor. It then
 * reads back the z array and the w value, prints every z entry equal to 1, the lifetime w and LB,
 * and waits for Enter.
 */
using System;

namespace CG_SN {
    class Program {
        static void Main(string[] args) {
            int M1, noPoints, noTypeSensor, noEvent;
            int[] Quality;
            int[,,] cover;
            double[] cost, Energy, energy;
            double B;
            double[,,] z;
            double w;
            SetInstance Instance = new SetInstance();

            // The fields below are read only after SetPoints has run, so they hold whatever it
            // set.
            Instance.SetPoints();
            noEvent = Instance.noEvent;
            noPoints = Instance.noPoints;
            noTypeSensor = Instance.noTypeSensor;
            B = Instance.B;
            cover = Instance.cover;
            cost = Instance.cost;
            Energy = Instance.Energy;
            energy = Instance.energy;
            Quality = Instance.Quality;
            M1 = Instance.M1;
            // The timing brackets only the manage construction, so the printed seconds exclude
            // getz, getw and printing.
            DateTime now = DateTime.Now;  // Now contains the current date and time, 
            manage Manage = new manage(noPoints, noTypeSensor, noEvent, B, cost, Energy, energy, Quality, cover, M1);
            DateTime now2 = DateTime.Now;
            TimeSpan ts = now2.Subtract(now);
            Console.WriteLine("Time Span: (second): " + ts.TotalSeconds);

            z = Manage.getz();
            w = Manage.getw();

            for (int i = 0; i < noPoints; i++)
                for (int j = 0; j < noTypeSensor; j++)
                    for (int k = 0; k < noEvent; k++)
                        if (z[i, j, k] == 1)
                            Console.WriteLine("z" + i + "," + j + "," + k + "=" + z[i, j, k]);
            Console.WriteLine();
            Console.WriteLine("Life Time=" + w);
            Console.WriteLine("LB=" + Manage.LB);

            // Keeps the console open until Enter is pressed.
            Console.ReadLine();
        }
    }
}
