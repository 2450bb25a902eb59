/*
 * Precomputes every permutation of N items into a table with one row per index from 0 to N!−1,
 * where Table[row, j] is the value placed at position j. Each row index is decoded digit by digit,
 * and each digit picks among the positions still free. PermutationIndexFromHash maps any int to a
 * row.
 */
namespace BrivaRix
{
    public class Permutations
    {
        public int N { get; private set; }
        public int P { get; private set; }

        public int[,] Table { get; private set; }

        public Permutations(int n)
        {
            N = n;
            P = 1;
            for (int i = N; i > 0; i--)
                P *= i;
            Table = new int[P, N];

            for (int state = 0; state < P; state++)
            {
                for (int i = 0; i < N; i++)
                    Table[state, i] = -1;

                // An arbitrary bijective mapping from integers to permutations
                int k = state;
                for (int i = 0; i < N; i++)
                {
                    // For example, with N = 3 and state 3, value 0 takes free slot 0, value 1 the
                    // second free slot and value 2 the last, giving [0, 2, 1].
                    int d = k % (N - i);
                    k /= (N - i);

                    int l = 0;
                    for (int j = 0; j < N; j++)
                    {
                        if (Table[state, j] < 0)
                        {
                            if (l == d)
                            {
                                Table[state, j] = i;
                                break;
                            }
                            l++;
                        }
                    }
                }
            }
        }

        public int PermutationIndexFromHash(int hash)
        {
            return (hash >>> 1) % P;
        }
    }
}
