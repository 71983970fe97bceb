using System;
using System.IO;

namespace TorbeRel
{
    /// <summary>
    /// Reads the factor count, each factor's level count and the 1-based indices of the wanted
    /// permutations, then overwrites the file. On success it writes "0" followed by each chosen
    /// permutation, one value per line; otherwise it writes a negative fault code.
    /// </summary>
    public class Permute
    {
        StreamWriter sw;
        public Permute(string file)
        {
            int N, K;
            StreamReader sr = new StreamReader(file);
            // Parsing through double accepts lines like "3.0". Convert.ToInt16 then rounds halves
            // to even, so "2.5" gives 2.
            N = Convert.ToInt16(Convert.ToDouble(sr.ReadLine().Trim()));
            // Arrays are 1-based and index 0 is unused.
            int[] R = new int[N + 1];
            int sum = 0;
            for (int i = 1; i <= N; i++)
            {
                R[i] = Convert.ToInt16(Convert.ToDouble(sr.ReadLine().Trim()));
                sum += R[i];
            }
            int num = Convert.ToInt32(Convert.ToDouble(sr.ReadLine().Trim()));
            // Indices must be ascending and at least one must be given. PERMUT compares them in
            // order against a running count and reads Selected[1] before any check.
            int[] selected = new int[num + 1];
            for (int i = 1; i <= num; i++)
            {
                selected[i] = Convert.ToInt32(Convert.ToDouble(sr.ReadLine().Trim()));
            }

            sr.Close();

            int[,] A = new int[N + 1, sum + 1];

            K = 0;
            int NPERMUT = 0;
            sw = new StreamWriter(file);
            // The argument order matters: the total item count goes in as N and the factor count
            // as K. The local K receives the fault code.
            PERMUT(sum, N, R, A, ref NPERMUT, ref K, selected, num);

            if (K != 0)
            {
                sw.WriteLine(-K);
            }
            sw.Close();
        }


        /// <summary>
        /// Steps through orderings of N items in which symbol J appears R[J] times. Row J (for J
        /// &lt; K) holds a sequence of only J and J+1, and row K holds the combined result.
        /// </summary>
        private void PERMUT(int N, int K, int[] R, int[,] A, ref int NPERMUT, ref int IFAULT, int[] Selected, int Nselected)
        {
            int N1 = N;
            int K1 = K - 1;
            int W, X;
            int ISUB, ISUBN = 0, ISUBN1;
            IFAULT = 1;
            // Check for null factors
            for (int I = 1; I <= K; I++)
            {
                if (R[I] == 0) return;
            }
            IFAULT = 2;
            // See if levels agree
            int sum = 0;
            for (int I = 1; I <= K; I++)
            {
                sum += R[I];
            }
            if (sum != N) return;
            IFAULT = 0;

            sw.WriteLine(0);
            int SelectCounter = 1;
            int NCount = 1;
            // Set up symbol arrays.
            int R2;
            // Row J starts sorted, with R[J] copies of J followed by the N1 items not yet
            // assigned, as J+1. With R = {2,1,1}, row 1 is 1 1 2 2 and row 2 is 2 3.
            for (int J = 1; J <= K1; J++)
            {
                R2 = R[J];
                for (int I = 1; I <= R2; I++)
                {
                    A[J, I] = J;
                }
                R2 = R[J] + 1;
                for (int I = R2; I <= N1; I++)
                {
                    A[J, I] = J + 1;
                }

                N1 = N1 - R[J];

            }
            //Start loop
            while (true)
            {
                // Each new permutation advances the last two-symbol row first.
                K1 = K - 1;
                // R3 is the used length of row K1. It grows by R[K1] as the search moves to
                // earlier rows.
                int R3 = R[K] + R[K1];
                // Count 1 is the starting arrangement, so the advance step is skipped for it.
                if (NCount != 1)
                {
                    //Search for a consecutive string of numbers "k1" and "k1+1"
                    //in the row K1 of the array A.
                    while (true)
                    {
                        bool found = false;
                        for (int J = 1; J <= R3 - 1; J++)
                        {
                            ISUB = J + 1;
                            if (A[K1, J] == K1 && A[K1, ISUB] == K1 + 1)
                            {
                                ISUBN = J - 2;      //ISUBN, the number of equal items in the middle
                                A[K1, J] = A[K1, ISUB]; //The string are switched
                                A[K1, ISUB] = A[K1, J] - 1;
                                found = true;
                                break;
                            }
                        }
                        if (found) break;
                        //No eligible strings has been found! Search unsuccessful!
                        //Reverse this row!
                        if (R3 != 1)
                        {

                            // Row K1 has no further arrangement. Reversing its first R3 entries
                            // returns it to its starting order before the next earlier row
                            // advances.
                            ISUBN1 = R3 / 2;
                            for (int J = 1; J <= ISUBN1; J++)
                            {
                                ISUBN = R3 - J + 1;
                                W = A[K1, J];
                                A[K1, J] = A[K1, ISUBN];
                                A[K1, ISUBN] = W;
                            }

                        }
                        K1--;
                        if (K1 > 0)
                        {
                            R3 += R[K1];
                            continue;
                        }
                        //If K1 reaches 0, the process is complete. return to the main part of the program.
                        NPERMUT = NCount - 1;
                        return;
                    }

                    if (ISUBN > 0)
                    {
                        //Eligible string has been found and switched in row K1
                        //Has the switch produced a string of the form "1" item "0"?
                        //Check for "1" item "0" starting at the detected string.
                        //If string found, switch the two items around and begin
                        //search for new string.
                        do
                        {
                            X = 0;
                            // The passes repeat until positions 1 to ISUBN+1 hold no "K1+1, K1"
                            // pair, which leaves the part before the swap in ascending order.
                            for (int J = 1; J <= ISUBN; J++)
                            {
                                ISUB = J + 1;
                                //Has the eligible string been switched to "1" "0"
                                if (A[K1, J] == K1 + 1 && A[K1, ISUB] == K1)
                                {
                                    A[K1, J] = A[K1, ISUB];
                                    A[K1, ISUB] = A[K1, J] + 1;
                                    //If eligible string switched to "1" "0" 
                                    //continue search for a new one
                                    X = 1;
                                }
                            }
                        }
                        while (X == 1);
                    }
                }


                //*   INSERT THE MOST RECENT PERMUTATION OF ROW 1 INTO
                //*   ROW K
                for (int I = 1; I <= N; I++)
                {
                    A[K, I] = A[1, I];
                }

                // Row 1 holds only 1s and 2s. Each pass replaces the positions holding J with row
                // J's entries in order, so the 2s become 2s and 3s, then the 3s become 3s and 4s,
                // up to symbol K.
                if (K != 2)
                {
                    //Within this permutation, re-sort this row to 
                    //bring identical element of row K 
                    //together and in correct order.
                    for (int J = 2; J <= K - 1; J++)
                    {
                        X = 1;
                        for (int I = 1; I <= N; I++)
                        {
                            if (A[K, I] == J)
                            {
                                A[K, I] = A[J, X];
                                X++;
                            }
                        }
                    }
                }

                //User or the calling procedure will select the permutation they need
                if (NCount == Selected[SelectCounter])
                {
                    for (int I = 1; I <= N; I++)
                    {
                        sw.WriteLine(A[K, I]);
                    }
                    // The loop ends after the last wanted index. An index beyond the number of
                    // permutations is never written.
                    SelectCounter++;
                    if (SelectCounter > Nselected)
                    {
                        break;
                    }
                }

                NCount++;
            }

        }

    }
}
