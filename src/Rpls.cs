/*
 * Reads a PLS regression job from a text file, fits it by conjugate gradients with
 * cross-validation over groups of observations, and overwrites the same file with the results. The
 * constructor parses the sizes, the list of dimensions to keep, the response values, the
 * column-major X matrix, the option flags and the group labels, and sets ifail when the input is
 * bad. It then calls PLSJAC once or twice. PLSJAC standardises the data in place through MEAVAR on
 * its first call, orders observations by label with ORDER and ISORT, and for each hold-out set
 * recentres and rescales the data with CENOUT and STAOUT before CGLS fits it. CGLS accumulates
 * PRESS, residuals, distances and running means and sums of squares of coefficients across
 * hold-out sets, which PLSJAC converts back to original units. All arrays are 1-based, with
 * element 0 unused.
 */
using System;
using System.IO;

namespace TorbeRel
{
    /// <summary>
    /// All work happens in the constructor, which reads the file, computes and writes back to the
    /// same path; instances hold no fields.
    /// </summary>
    public class Rpls
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="file"></param>
        public Rpls(string file)
        {
            // Declare local variables.
            int ifail = 0, i, j;

            // Read input file.
            var sr = new StreamReader(file);
            // The first four lines give n rows, m X columns, idef (the number of CGLS steps) and
            // nd (the count of dimension numbers that follow); Convert.ToInt16 limits each to the
            // short range and throws on text that is not an integer.
            int n = Convert.ToInt16(sr.ReadLine());
            int m = Convert.ToInt16(sr.ReadLine());
            int idef = Convert.ToInt16(sr.ReadLine());
            int nd = Convert.ToInt16(sr.ReadLine());
            // Sizes of the X matrix (m columns of n values), of m coefficients per kept dimension,
            // and of n residuals per kept dimension.
            var lennom = m * n;
            var lenrm = m * nd;
            var lennrm = n * nd;

            // A zero or negative idef gives code 9 and m equal to 1 gives code 4; both drop
            // straight to the error write at the end.
            if (!(idef > 0))
            {
                ifail = 9;
            }
            else if (m == 1)
            {
                ifail = 4;
            }
            else
            {
                // The nd dimension numbers must rise strictly and stay within 1..idef, because
                // ipreva starts at 0. For example 2, 5 with idef 5 passes, while 5, 2 or 6 gives
                // code 5.
                int ipreva = 0;
                // One slot beyond nd is kept so the zero at nd+1 can end the scan in PLSJAC that
                // counts kept dimensions.
                var iy = new int[nd + 2];
                for (i = 1; i <= nd; i++)
                {
                    int ni = Convert.ToInt16(sr.ReadLine());
                    if (ni <= ipreva || ni > idef)
                    {
                        // Discrepancy in study numbers.
                        ifail = 5;
                        // Leaving at the first bad number skips the rest of the input, and ifail 5
                        // sends control to the error write.
                        break;
                    }

                    iy[i] = ni;
                    ipreva = ni;
                } // for

                if (ifail == 0)
                {
                    // PLSJAC scans for this terminator; with iy holding 2, 5, 0 it finds two kept
                    // dimensions.
                    iy[nd + 1] = 0;
                    // vmea receives the n response values and vsd the m*n X values column by
                    // column, element (i, j) at (j-1)*n+i. PLSJAC takes them as Y and DATA and
                    // standardises both in place.
                    var vmea = new double[n + 1];
                    for (i = 1; i <= n; i++)
                    {
                        vmea[i] = Convert.ToDouble(sr.ReadLine());
                    }
                    var vsd = new double[lennom + 1];
                    for (i = 1; i <= lennom; i++)
                    {
                        vsd[i] = Convert.ToDouble(sr.ReadLine());
                    }

                    // Get analysis options.
                    var lopt = new bool[8];
                    // lopt and lanal are flag sets indexed from 1; PLSJAC reads slot 1 for
                    // residuals, 2 for beta, 3 for beta variances and 4 for direction
                    // coefficients. lanal goes to runs that need different flags from lopt, and
                    // lrmr marks that an extra fit on all observations is needed.
                    var lanal = new bool[5];
                    bool lrmr = false;
                    bool lsep;
                    // lsep is set when a single kept dimension equals idef; PLSJAC then runs in
                    // fixed-dimension mode, storing one fit and packing the variances as a lower
                    // triangle.
                    if (nd == 1 && iy[1] == idef)
                    {
                        lsep = true;
                    }
                    else
                    {
                        lsep = false;
                    }
                    // Each option line is an integer, 0 meaning off. This one requests direction
                    // coefficients; they are produced only through lanal, so lopt[4] stays false
                    // and a run passed lopt never writes its COEF argument.
                    int itv = Convert.ToInt16(sr.ReadLine());
                    if (itv == 0)
                    {
                        lopt[4] = false;
                        lanal[4] = false;
                    }
                    else
                    {
                        lopt[4] = false;
                        lrmr = true;
                        lanal[4] = true;
                    }
                    // A nonzero value sets lopt[7], which rescales tnorm in the two-group branch,
                    // and also asks for the extra all-observation run.
                    itv = Convert.ToInt16(sr.ReadLine());
                    if (itv == 0)
                    {
                        lopt[7] = false;
                    }
                    else
                    {
                        lopt[7] = true;
                        lrmr = true;
                    }
                    // Coefficients beta: lbeta is m per kept dimension, or 1 when not requested so
                    // the output loop writes one value at most.
                    itv = Convert.ToInt16(sr.ReadLine());
                    int lbeta;
                    if (itv == 0)
                    {
                        lopt[2] = false;
                        lbeta = 1;
                    }
                    else
                    {
                        lopt[2] = true;
                        lbeta = lenrm;
                    }
                    // Beta variances: in fixed-dimension mode they form a packed m by m lower
                    // triangle of m(m+1)/2 values, 6 for m = 3; otherwise m diagonal values per
                    // kept dimension.
                    itv = Convert.ToInt16(sr.ReadLine());
                    int lvb;  // Length of VARBET.
                    if (itv == 0)
                    {
                        lopt[3] = false;
                        lvb = 1;
                    }
                    else
                    {
                        lopt[3] = true;
                        if (lsep)
                        {
                            lvb = m * (m + 1) / 2;
                        }
                        else
                        {
                            lvb = lenrm;
                        }
                    }
                    itv = Convert.ToInt16(sr.ReadLine());
                    if (itv == 0)
                    {
                        lopt[6] = false;
                    }
                    else
                    {
                        lopt[6] = true;
                    }
                    // The constant is built from beta and the means, so asking for it without beta
                    // is rejected with code 6.
                    if (lopt[6] && !lopt[2])
                    {
                        // Must have coefficients available to give constant for Y values.
                        ifail = 6;
                    }
                    else
                    {
                        // kdis selects how group labels are given: 1 means one more line describes
                        // them, n means one label line per observation, and any other count gives
                        // code 7.
                        int kdis = Convert.ToInt16(sr.ReadLine());

                        // Get X matrix.
                        var lab = new int[n + 1];
                        // lenria records the largest label; it chooses the branch taken below and
                        // weights the jackknife output.
                        int lenria = 1;
                        if (kdis == 1)
                        {
                            int kpred = Convert.ToInt16(sr.ReadLine());
                            // kpred 0 gives every observation label 1, so PLSJAC finds a single
                            // group, holds nothing out and fits all observations once.
                            if (kpred == 0)
                            {
                                // Each study is a different group.
                                for (i = 1; i <= n; i++)
                                {
                                    lab[i] = 1;
                                }
                                lenria = 1;
                            }
                            else
                            {
                                // Groups are consecutive.
                                ipreva = kpred - 1;
                                // Adding kpred-1 before integer division gives the ceiling of
                                // i/kpred, so runs of kpred consecutive observations share a
                                // label; with n = 10 and kpred = 3 the labels are
                                // 1,1,1,2,2,2,3,3,3,4.
                                for (i = 1; i <= n; i++)
                                {
                                    lab[i] = (i + ipreva) / kpred;
                                }
                                // lenria is the number of blocks rounded up: 10/3 gives 3 and the
                                // leftover row raises it to 4.
                                lenria = n / kpred;
                                if (n > lenria * kpred) lenria++;
                            }
                        }
                        else if (kdis != n)
                        {
                            // Mismatch between X and Y.
                            ifail = 7;
                        }
                        else
                        {
                            // Explicit labels: lenria ends as the largest label read, but never
                            // below 1.
                            lenria = 1;
                            for (i = 1; i <= n; i++)
                            {
                                int inga = Convert.ToInt16(sr.ReadLine());
                                lab[i] = inga;
                                lenria = Math.Max(lenria, inga);
                            }
                        } // if-else

                        if (ifail == 0)
                        {
                            // Get output options.
                            itv = Convert.ToInt16(sr.ReadLine());
                            // Residuals output: lresi spans nd blocks of n values, or 1 when not
                            // requested.
                            int lresi;
                            if (itv == 0)
                            {
                                lopt[1] = false;
                                lresi = 1;
                            }
                            else
                            {
                                lopt[1] = true;
                                lresi = lennrm;
                            }
                            // lopt[5] only decides whether the Mahalanobis distances are written.
                            itv = Convert.ToInt16(sr.ReadLine());
                            if (itv == 0)
                            {
                                lopt[5] = false;
                            }
                            else
                            {
                                lopt[5] = true;
                            }
                            // All input has been read; the same path is opened for writing later,
                            // so the results replace the input.
                            sr.Close();

                            bool ltest = false;

                            // Grouped cross-validation needed.
                            if (lenria > 2 && lopt[2])
                            {
                                // With more than two groups and beta requested, the extra
                                // all-observation fit fills betacv so the output can combine it
                                // with the mean over hold-out sets.
                                lrmr = true;
                                lanal[2] = true;
                            }
                            else
                            {
                                lanal[2] = false;
                            }

                            // Allocate arrays.
                            var xmean = new double[m + 2];
                            // xmean and xstd hold m+1 means and scales, the last for the response;
                            // xstd starting at zero tells PLSJAC it still has to standardise the
                            // data.
                            var xstd = new double[m + 2];
                            var press = new double[idef + 1];
                            double[] beta;
                            // When only variances are asked for, beta still needs m values per
                            // kept dimension because PLSJAC keeps the running means there while
                            // forming the variances.
                            if (lopt[3] && !lopt[2])
                            {
                                beta = new double[lenrm + 1];
                            }
                            else
                            {
                                beta = new double[lbeta + 1];
                            }
                            double[] varbet;
                            // With beta but no variances, the running update in CGLS still writes
                            // m sums of squares into varbet from slot 1, so it needs m slots.
                            if (lopt[2] && !lopt[3])
                            {
                                varbet = new double[m + 1];
                            }
                            else
                            {
                                varbet = new double[lvb + 1];
                            }
                            // coef holds m direction coefficients for each of the idef dimensions.
                            var coef = new double[m * idef + 1];
                            var resi = new double[lresi + 1];
                            var dmaha = new double[n + 1];
                            var tt = new double[2];
                            var tnorm = new double[idef + 1];
                            var alfa = new double[idef + 1];
                            // r, tcol, bcol, gcol and dcol are the residual, score, coefficient,
                            // gradient and search-direction work vectors of CGLS; xmoc is its
                            // working X, rewritten for each hold-out set, and s keeps that set's
                            // column scales.
                            var r = new double[n + 1];
                            var tcol = new double[n + 1];
                            var bcol = new double[m + 1];
                            var gcol = new double[m + 1];
                            var dcol = new double[m + 1];
                            var xmoc = new double[lennom + 1];
                            var s = new double[m + 1];
                            var gs = new double[2];
                            var sm = new double[2];
                            // lout receives held-out indices and labin the label-ordered indices,
                            // with its first slot replaced by the number of hold-out sets.
                            var lout = new int[n + 1];
                            var labin = new int[n + 1];
                            var betacv = new double[lenrm + 1];

                            // Perform analysis.
                            int k = 0;
                            // abort marks code 8 from PLSJAC; it skips writing results, and
                            // control falls through to the error write at the end.
                            bool abort = false;
                            for (i = 1; i <= lennom; i++)
                            {
                                xmoc[i] = vsd[i];
                            }
                            // With a largest label of 2, one PLSJAC run with the requested outputs
                            // is enough; the means are then shifted from whole-data to
                            // training-row terms below.
                            if (lenria == 2)
                            {
                                lanal[1] = lopt[1];
                                lanal[2] = lopt[2];
                                lanal[3] = lopt[3];
                                lrmr = false;
                                PLSJAC(ref lab, ref lsep, ref ltest, ref idef,
                                       ref iy, ref lanal, ref n, ref m, ref vmea, ref vsd,
                                       ref xmean, ref xstd, ref press, ref beta,
                                       ref varbet, ref coef, ref resi, ref dmaha,
                                       ref tt, ref tnorm, ref alfa, ref r, ref tcol,
                                       ref bcol, ref gcol, ref dcol, ref xmoc,
                                       ref gs, ref s, ref lout, ref labin, ref ifail);
                                // Code 8 means some hold-out set left no more training rows than
                                // idef; only the code is written.
                                if (ifail == 8)
                                {
                                    abort = true;
                                }
                                else
                                {
                                    // Count the studies held out in the first group.
                                    for (i = 1; i <= n; i++)
                                    {
                                        // k counts the leading nonzero entries of lout, which
                                        // PLSJAC fills with held-out indices from position 1; if
                                        // none is zero, k becomes n.
                                        if (lout[i] == 0)
                                        {
                                            break;
                                        }
                                    }
                                    k = i - 1;
                                    // l is the number of training rows.
                                    int l = n - k;
                                    // The data were standardised over all n rows, so the training
                                    // rows' mean in standard units is minus the held-out sum over
                                    // l; scaling by xstd moves xmean to the training mean in
                                    // original units. Example: held-out sum 0.6, l = 3 and xstd 2
                                    // lower xmean by 0.4.
                                    for (j = 1; j <= m; j++)
                                    {
                                        double sumfst = 0;
                                        int iostar = n * (j - 1);
                                        for (i = 1; i <= k; i++)
                                        {
                                            sumfst = sumfst + vsd[iostar + lout[i]];
                                        }

                                        sumfst = sumfst / l;
                                        xmean[j] = xmean[j] - xstd[j] * sumfst;
                                    } // for

                                    // The same shift for the response, kept in slot m+1.
                                    double ozero = 0.0;
                                    j = m + 1;
                                    for (i = 1; i <= k; i++)
                                    {
                                        ozero = ozero + vmea[lout[i]];
                                    }

                                    xmean[j] = xmean[j] - xstd[j] * ozero / l;
                                    double avydf = ozero / k;
                                    // Standardised responses have total sum of squares 1;
                                    // subtracting the held-out sum of squares about its own mean
                                    // and the between-set term ozero squared times (1/l + 1/k)
                                    // leaves the training rows' centred sum of squares.
                                    double sxx = 1.0;
                                    for (i = 1; i <= k; i++)
                                    {
                                        double t2 = vmea[lout[i]] - avydf;
                                        sxx = sxx - t2 * t2;
                                    } // for

                                    sxx = sxx - ozero * ozero * (1.0 / l + 1.0 / k);
                                    double denom = 1.0 / sxx;
                                    // denom expresses tnorm as a share of that training sum of
                                    // squares, and its square root rescales the coefficients.
                                    if (lopt[7])
                                    {
                                        for (j = 1; j <= idef; j++)
                                        {
                                            tnorm[j] = denom * tnorm[j];
                                        }
                                    }
                                    if (lanal[4])
                                    {
                                        // Correct coefficients.
                                        int ntot = m * idef;
                                        denom = Math.Sqrt(denom);
                                        for (i = 1; i <= ntot; i++)
                                        {
                                            coef[i] = denom * coef[i];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise, when lrmr is set, an all-observation fit runs first:
                                // labn gives every row label 1, residual and variance outputs are
                                // off and beta goes to betacv. This run also standardises vmea and
                                // vsd, so the next call skips that step.
                                if (lrmr)
                                {
                                    var labn = new int[n + 1];
                                    for (i = 1; i <= n; i++)
                                    {
                                        labn[i] = 1;
                                    }
                                    lanal[1] = false;
                                    lanal[3] = false;
                                    PLSJAC(ref labn, ref lsep, ref ltest, ref idef,
                                           ref iy, ref lanal, ref n, ref m, ref vmea, ref vsd,
                                           ref xmean, ref xstd, ref press, ref betacv,
                                           ref varbet, ref coef, ref resi, ref dmaha,
                                           ref tt, ref tnorm, ref alfa, ref r, ref tcol,
                                           ref bcol, ref gcol, ref dcol, ref xmoc,
                                           ref gs, ref s, ref lout, ref labin, ref ifail);
                                    if (ifail == 8) abort = true;
                                }
                                if (!abort)
                                {
                                    // Passing lopt leaves LSTOR[4] false, so this run never writes
                                    // its COEF argument sm, and coef keeps the values from the run
                                    // above.
                                    PLSJAC(ref lab, ref lsep, ref ltest, ref idef,
                                           ref iy, ref lopt, ref n, ref m, ref vmea, ref vsd,
                                           ref xmean, ref xstd, ref press, ref beta,
                                           ref varbet, ref sm, ref resi, ref dmaha,
                                           ref tt, ref tnorm, ref alfa, ref r, ref tcol,
                                           ref bcol, ref gcol, ref dcol, ref xmoc,
                                           ref gs, ref s, ref lout, ref labin, ref ifail);
                                }
                            }

                            // On success the results replace the file: the error code, then blocks
                            // of values, each closed by a line that starts with a colon and names
                            // the block.
                            if (!abort)
                            {
                                // Save results in R file.
                                StreamWriter sw = new StreamWriter(file);
                                sw.WriteLine(ifail);
                                sw.WriteLine(":  Ifail");
                                // j is the number of rows behind each PRESS total: k held-out rows
                                // in the two-group case, otherwise n. Multiplying by the squared
                                // response scale over j gives a mean squared error in original
                                // units; press 0.2, xstd 3 and n 10 give 0.18.
                                if (lenria == 2)
                                {
                                    j = k;
                                }
                                else
                                {
                                    j = n;
                                }
                                double scale = xstd[m + 1];
                                scale = scale * scale / j;
                                for (i = 1; i <= idef; i++)
                                {
                                    sw.WriteLine(press[i] * scale);
                                    // In fixed-dimension mode only PRESS[1] is filled, so a single
                                    // value is written.
                                    if (lsep)
                                    {
                                        // Only one response variable.
                                        break;
                                    }
                                }
                                sw.WriteLine(":  Press");
                                // Residuals come as nd blocks of n values, one block per kept
                                // dimension.
                                if (lopt[1])
                                {
                                    // Residuals.
                                    int lh = 0;
                                    for (i = 1; i <= lennrm; i++)
                                    {
                                        sw.WriteLine(resi[i]);
                                        lh++;
                                        if (lh == n)
                                        {
                                            sw.WriteLine(":  Residu");
                                            lh = 0;
                                        }
                                    }
                                }
                                if (lopt[5])
                                {
                                    // Mahalanobis distances in DMAHA.
                                    for (i = 1; i <= n; i++)
                                    {
                                        sw.WriteLine(dmaha[i]);
                                    }
                                    sw.WriteLine(":  Mahalanobis");
                                }
                                // With grouped cross-validation each beta is written in jackknife
                                // bias-corrected form, lenria times the all-observation value
                                // minus lenria-1 times the hold-out mean; lenria 4, betacv 1.0 and
                                // beta 1.2 give 4.0 - 3.6 = 0.4.
                                if (lrmr && lanal[2])
                                {
                                    double denc = lenria;
                                    int lh = 0;
                                    for (i = 1; i <= lbeta; i++)
                                    {
                                        sw.WriteLine(denc * betacv[i] - (denc - 1.0) * beta[i]);
                                        lh++;
                                        if (lh == m)
                                        {
                                            sw.WriteLine(":  Beta");
                                            lh = 0;
                                        }
                                    }
                                }
                                else if (lopt[2])
                                {
                                    int lh = 0;
                                    for (i = 1; i <= lbeta; i++)
                                    {
                                        // An infinite value is written as the text NaN.
                                        if (double.IsInfinity(beta[i]))
                                        {
                                            sw.WriteLine("NaN");
                                        }
                                        else
                                        {
                                            sw.WriteLine(beta[i]);
                                        }
                                        lh++;
                                        if (lh == m)
                                        {
                                            sw.WriteLine(":  Beta");
                                            lh = 0;
                                        }
                                    }
                                }
                                if (lopt[3])
                                {
                                    // ll is the block length: m values per kept dimension, or the
                                    // whole packed triangle as one block in fixed-dimension mode.
                                    int lh = 0;
                                    int ll = m;
                                    if (lsep) ll = lvb;
                                    // Variances are written only with more than two groups;
                                    // otherwise every slot is written as NaN so the block layout
                                    // stays the same.
                                    if (lenria > 2)
                                    {
                                        for (i = 1; i <= lvb; i++)
                                        {
                                            sw.WriteLine(varbet[i]);
                                            lh++;
                                            if (lh == ll)
                                            {
                                                sw.WriteLine(":  Varbeta");
                                                lh = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (i = 1; i <= lvb; i++)
                                        {
                                            sw.WriteLine("NaN");
                                            lh++;
                                            if (lh == ll)
                                            {
                                                sw.WriteLine(":  Varbeta");
                                                lh = 0;
                                            }
                                        } // for
                                    } // if-else
                                }
                                if (lopt[6])
                                {
                                    // For each kept dimension the constant is the response mean
                                    // minus the sum of beta times the X means, taking m
                                    // coefficients from offset (i-1)*m; in the two-group case
                                    // these means were moved to the training rows above.
                                    if (!(lenria > 2))
                                    {
                                        j = -m;
                                        for (i = 1; i <= nd; i++)
                                        {
                                            j += m;
                                            double t1 = xmean[m + 1];
                                            for (int k2 = 1; k2 <= m; k2++)
                                            {
                                                t1 = t1 - beta[j + k2] * xmean[k2];
                                            }
                                            sw.WriteLine(t1);
                                        }
                                    }
                                    else
                                    {
                                        // With grouped x-validation, the constant is unavailable.
                                        for (i = 1; i <= nd; i++)
                                        {
                                            sw.WriteLine("NaN");
                                        }
                                    }
                                    sw.WriteLine(":  Constant");
                                }
                                // Coefficients are written for all idef dimensions, m per block.
                                if (lanal[4])
                                {
                                    int kh = m * idef;
                                    int lh = 0;
                                    for (i = 1; i <= kh; i++)
                                    {
                                        if (double.IsInfinity(coef[i]))
                                        {
                                            sw.WriteLine("NaN");
                                        }
                                        else
                                        {
                                            sw.WriteLine(coef[i]);
                                        }
                                        lh++;
                                        if (lh == m)
                                        {
                                            sw.WriteLine(":  Coefficients");
                                            lh = 0;
                                        }
                                    }
                                }
                                sw.Close();
                                return;
                            }
                        } // if
                    } // if-else
                } // if
            } // if-else

            // Return with error message.
            sr.Close();
            // Reached on any input error or on code 8; only the code is written, replacing the
            // file's previous content.
            var sw2 = new StreamWriter(file);
            sw2.WriteLine(ifail);
            sw2.WriteLine(":  Ifail");
            sw2.Close();
        } // Rpls()


        #region Private methods

        /// <summary>
        ///     Fits PLS predictors with cross-validation over the groups given in ILEAV and scales the results back to the original units.
        /// </summary>
        private void PLSJAC(ref int[] ILEAV, ref bool FIXDIM, ref bool PRECIS, ref int NPLS, ref int[] ISTOR, ref bool[] LSTOR, ref int N, ref int M, ref double[] Y, ref double[] DATA, ref double[] VMEA, ref double[] VSD, ref double[] PRESS, ref double[] BETA, ref double[] VARBET, ref double[] COEF, ref double[] RESI, ref double[] DMAHA, ref double[] TT, ref double[] TNORM, ref double[] ALFA, ref double[] R, ref double[] T, ref double[] B, ref double[] G, ref double[] D, ref double[] X, ref double[] GS, ref double[] S, ref int[] LOUT, ref int[] IGROUP, ref int IFAIL)
        {
            // Declarations and assignment statements
            double ONE = 0.0, ZERO = 0.0, SUM = 0.0, SUMWT = 0.0;
            // IST counts kept dimensions, NG hold-out sets and NL the rows in the current set; JH
            // is its label, IG the position in IGROUP where the next set starts and NTOT where the
            // current one ends.
            int IST = 0, IG = 0, JH = 0, NG = 0, NTOT = 0, NL = 0, LEE = 0;

            // Count the dimensions stored in ISTOR.
            int kst = 0;
            // Counts the positive entries of ISTOR before its first zero or negative value; with
            // 2, 5, 0 the loop stops at kst = 3, so IST is 2.
            do
            {
                kst++;
            } while (ISTOR[kst] > 0);
            IST = kst - 1;

            // Compute means & SDs of training data.
            ZERO = 0.0;
            ONE = 1.0;
            // A VSD[1] that is zero, or negligible against 1, means the data are not yet
            // standardised: MEAVAR then centres and scales DATA and Y in place and records their
            // means and scales, the response in slot M+1. Later calls on the same arrays skip
            // this.
            if ((ONE + VSD[1]) == ONE)
            {
                MEAVAR(ref DATA, ref VSD, ref VMEA, ref N, M, ref SUMWT);
                double[] dumsd = new double[2];
                double[] dummea = new double[2];
                MEAVAR(ref Y, ref dumsd, ref dummea, ref N, 1, ref SUMWT);
                VSD[M + 1] = dumsd[1];
                VMEA[M + 1] = dummea[1];
            }
            // Fixed-dimension mode stores only the fit after NPLS steps, so ISTOR[1] becomes NPLS;
            // one PRESS value, m betas and a packed m(m+1)/2 triangle are cleared.
            if (FIXDIM)
            {
                // Construct PLS1 predictor.
                ISTOR[1] = NPLS;
                IST = 1;
                if (LSTOR[2] || LSTOR[3])
                    INIT(ref BETA, M, ZERO);
                if (LSTOR[3])
                    INIT(ref VARBET, M * (M + 1) / 2, ZERO);
                INITF(ref PRESS, 1, 0.0);
            }
            else
            {
                // Construct PLSn predictors.
                if (IST > 0)
                {
                    // Otherwise m betas and m variance slots are cleared per kept dimension, and
                    // one PRESS value per step up to NPLS.
                    if (LSTOR[2] || LSTOR[3])
                        INIT(ref BETA, M * IST, ZERO);
                    if (LSTOR[3])
                        INIT(ref VARBET, M * IST, ZERO);
                }
                INITF(ref PRESS, NPLS, 0.0);
            }
            // SUM counts the hold-out sets processed and is the divisor of the running means in
            // CGLS; DMAHA and COEF accumulate across sets, so they start at zero.
            SUM = 0.0;
            INITF(ref DMAHA, N, 0.0);
            if (LSTOR[4])
                INITF(ref COEF, M * NPLS, 0.0);
            // IGROUP receives the observation indices ordered by falling label, equal labels in
            // index order, so each group forms one contiguous run.
            ORDER(N, ref ILEAV, ref IGROUP);

            // Find type and number of groups and assign pointers to items in each one.
            var testSet = false;        // Groups 2 and 1: group 2 is held out once as a test set.
            var single = false;         // Only one hold-out set to process.
            // An equal first and last label means every label is the same: one fit on all rows
            // with nothing held out, and NTOT past the end so the loop runs once.
            if (ILEAV[IGROUP[1]] == ILEAV[IGROUP[N]])
            {
                NL = 0;
                NG = 1;
                NTOT = N + 1;
                single = true;
            }
            else if (ILEAV[IGROUP[1]] == 2 && ILEAV[IGROUP[N]] == 1)
            {
                // Labels only 2 and 1: the label-2 rows, which come first, are collected into LOUT
                // as one test set. single stays set so the loop uses them once, and with NTOT past
                // the end no set follows; NG is still reported as 2.
                testSet = true;
                NG = 2;
                NTOT = N + 1;
                IG = 1;
                JH = ILEAV[IGROUP[IG]];
                LOUT[1] = IGROUP[IG];
                NL = 1;
                for (int i = IG + 1; i <= N; i++)
                {
                    if (!(ILEAV[IGROUP[i]] == JH))
                    {
                        single = true;
                        break;
                    }
                    NL = NL + 1;
                    LOUT[NL] = IGROUP[i];
                }
            }

            // In the general case each run of equal labels is held out in turn.
            if (!single)
            {
                IG = 1;
                NG = 0;
            }

            while (true)
            {
                // Collect the next run: LOUT gets its indices, NL its size, and NTOT stops at the
                // first index of the following run or at N+1.
                if (!single)
                {
                    if (IG > N) break;
                    NG++;
                    JH = ILEAV[IGROUP[IG]];
                    LOUT[1] = IGROUP[IG];
                    NL = 1;
                    for (NTOT = IG + 1; NTOT <= N; NTOT++)
                    {
                        if (!(ILEAV[IGROUP[NTOT]] == JH)) break;
                        NL = NL + 1;
                        LOUT[NL] = IGROUP[NTOT];
                    }
                }
                // Clearing single makes later passes gather their own sets; IG moves to the start
                // of the next run.
                single = false;
                IG = NTOT;

                // Test whether too few studies remain outside the hold-out set.
                if (N - NL <= NPLS)
                {
                    // The training rows must outnumber NPLS, the number of CGLS steps; N = 10, NL
                    // = 4 and NPLS = 6 stop here with code 8.
                    IFAIL = 8;
                    return;
                }

                // CENOUT shifts the response so the training rows have mean zero; STAOUT does the
                // same for each X column, scales it to unit training sum of squares and keeps the
                // scale in S[m]. LEE is the column's first element.
                CENOUT(N, Y, ref R, LOUT, NL);
                for (int m = 1; m <= M; m++)
                {
                    LEE = ((m - 1) * N) + 1;      // Generate X pointer
                    double sdin = S[m];
                    STAOUT(N, DATA, ref X, ref sdin, LOUT, NL, LEE);
                    S[m] = sdin;
                }

                // SUM is now the 1-based number of this set, the divisor for the running means in
                // CGLS.
                SUM = SUM + ONE;
                CGLS(ref NPLS, ref ISTOR, ref LSTOR, ref N, ref R, ref T, ref M, ref B, ref G, ref D, ref X, ref FIXDIM, ref PRECIS, ref testSet, ref PRESS, ref BETA, ref VARBET, ref COEF, ref RESI, ref DMAHA, ref TT, ref TNORM, ref ALFA, ref GS, ref S, ref SUM, ref LOUT, ref NL);
            }

            // Stored betas move from standardised to original units, times the response scale over
            // the column scale. The accumulated sums of squares become jackknife variances,
            // (NG-1)/NG times the sum, rescaled the same way on both sides; NG 5 multiplies by
            // 0.8.
            if (FIXDIM)
            {
                double avfact = NG;
                if (LSTOR[2] || LSTOR[3])
                {
                    LEE = 0;
                    for (int j = 1; j <= M; j++)
                    {
                        BETA[j] = BETA[j] * VSD[M + 1] / VSD[j];
                        if (LSTOR[3])
                        {
                            for (int i = 1; i <= j; i++)
                            {
                                LEE = LEE + 1;
                                VARBET[LEE] = (avfact - ONE) / avfact * VARBET[LEE] / VSD[i] * VSD[M + 1] * VSD[M + 1] / VSD[j];
                            } // for
                        }
                    } // for
                }
            } // if
            else
            {
                // The same rescaling per kept dimension, each with a diagonal of m variances.
                double avfact = NG;
                if (LSTOR[2] || LSTOR[3])
                {
                    for (int i = 1; i <= IST; i++)
                    {
                        LEE = (i - 1) * M;
                        for (int j = 1; j <= M; j++)
                        {
                            BETA[LEE + j] = BETA[LEE + j] * VSD[M + 1] / VSD[j];
                        }
                    }
                }

                if (LSTOR[3])
                {
                    for (int i = 1; i <= IST; i++)
                    {
                        LEE = (i - 1) * M;
                        for (int j = 1; j <= M; j++)
                        {
                            VARBET[LEE + j] = (avfact - ONE) / avfact * VARBET[LEE + j] * (VSD[M + 1] / VSD[j]) * (VSD[M + 1] / VSD[j]);
                        }
                    } // for-for
                }
            } // if-else
            // Direction coefficients are only divided by the column scales.
            if (LSTOR[4])
            {
                for (int i = 1; i <= NPLS; i++)
                {
                    LEE = (i - 1) * M;
                    for (int j = 1; j <= M; j++)
                    {
                        COEF[LEE + j] = COEF[LEE + j] / VSD[j];
                    }
                } // for
            } // if
            // ALFA holds the step lengths of the last set processed, rescaled to response units.
            for (int i = 1; i <= Math.Abs(NPLS); i++)
            {
                ALFA[i] = ALFA[i] * VSD[M + 1];
            }
            if (LSTOR[1])
            {
                // Residuals are rescaled to response units for each kept dimension.
                var dmpred = VSD[M + 1];
                for (int i = 1; i <= IST; i++)
                {
                    LEE = (i - 1) * N;
                    for (int j = 1; j <= N; j++)
                    {
                        RESI[LEE + j] = RESI[LEE + j] * dmpred;
                    }
                }
            }
            // The first slot of IGROUP returns the number of hold-out sets, replacing an index.
            IGROUP[1] = NG;
        } // PLSJAC()


        /// <summary>
        ///     Compute means & standard deviations of columns of X and standardise the columns.
        /// </summary>
        private void MEAVAR(ref double[] X, ref double[] SS, ref double[] VMEAN, ref int N, int M, ref double SUMWT)
        {
            // Initialise variables.
            double ZERO = 0.0;
            // TINY replaces a zero sum of squares, so a constant column is divided by 1e-10 rather
            // than by zero.
            double TINY = 0.00000000000000000001;
            double T = 0.0;
            double TT = 0.0;
            double TFT = 0.0;
            int LEE = 0;
            double DMEA;

            // Initialise columns.
            for (int j = 1; j <= M; j++)
            {
                VMEAN[j] = ZERO;
                SS[j] = ZERO;
            }

            SUMWT = ZERO;
            // Each row has weight 1, so TFT is 1/count and the loop is a running mean and
            // sum-of-squares update: values 2 and 4 move the mean to 2 then 3, and SS gains 4
            // times 1/2 = 2.
            TT = 1.0;

            for (int i = 1; i <= N; i++)
            {
                SUMWT = SUMWT + TT;
                TFT = TT / SUMWT;
                // Element (i, j) of the column-major matrix is at (j-1)*N+i; LEE starts one column
                // back and steps by N.
                LEE = -N + i;

                for (int j = 1; j <= M; j++)
                {
                    LEE = LEE + N;
                    // Now compute means and the sum of squares.
                    DMEA = X[LEE] - VMEAN[j];
                    T = DMEA * DMEA * TT;
                    SS[j] = SS[j] + T - T * TFT;
                    VMEAN[j] = VMEAN[j] + DMEA * TFT;
                }
            } // for

            // Compute standard deviations and standardize columns.
            LEE = 0;
            for (int j = 1; j <= M; j++)
            {
                // Special guard against zero column sum of squares.
                if (SS[j] <= ZERO)
                    SS[j] = TINY;

                // SS becomes the root of the sum of squared deviations, not divided by N, so each
                // standardised column has sum of squares 1.
                SS[j] = Math.Sqrt(SS[j]);
                for (int i = 1; i <= N; i++)
                {
                    LEE = LEE + 1;
                    X[LEE] = (X[LEE] - VMEAN[j]) / SS[j];
                }
            } // for
        } // MEAVAR()


        /// <summary>
        ///     Update means VM with the scaled values of Y.
        /// </summary>
        /// <param name="startIndex">First element of VM to update.</param>
        private void UPDM(ref double[] VM, double[] Y, double[] SD, int M, double SUM, int startIndex)
        {
            // Declarations and assignment statements.
            double TT = 0.0;

            // Update of means.       
            for (int i = 1; i <= M; i++)
            {
                // Running mean over hold-out sets: VM moves by (value - VM)/SUM, the value being Y
                // over SD, so at SUM 1 it equals the first value.
                int lee = startIndex - 1 + i;
                TT = Y[i] / SD[i] - VM[lee];
                VM[lee] = VM[lee] + TT / SUM;
            }
        } // UPDM()


        /// <summary>
        ///     Update sum of squares and products matrix and means of the scaled values of Y.
        /// </summary>
        private void UPDMC(ref double[] SSP, ref double[] VM, double[] Y, double[] SD, int M, double SUM, double[] WORK)
        {
            // Declarations and assignment statements.
            double T = 0.0;
            double TT = 0.0;
            int L = 0;

            // Update of sum of squares matrix.
            for (int i = 1; i <= M; i++)
            {
                // WORK keeps the deviations from the old means; each lower-triangle entry, packed
                // row by row, gains their product times (SUM-1)/SUM before the mean moves, the
                // running update of a cross-product sum.
                WORK[i] = Y[i] / SD[i] - VM[i];
                TT = WORK[i];
                for (int j = 1; j <= i; j++)
                {
                    L = L + 1;
                    T = TT * WORK[j];
                    SSP[L] = SSP[L] + T - T / SUM;
                }
                // Update of means.
                VM[i] = VM[i] + TT / SUM;
            }
        } // UPDMC


        /// <summary>
        ///     Update sums of squares & means of the scaled values of Y.
        /// </summary>
        private void UPDMV(ref double[] S, ref double[] VM, double[] Y, double[] SD, ref int M, ref double SUM, int startS, int startVM)
        {
            // Declarations and assignment statements.
            double T = 0.0;
            double TT = 0.0;

            for (int i = 1; i <= M; i++)
            {
                // Diagonal form of the same update, writing M means from startVM and M sums of
                // squares from startS; old mean 1, value 3 and SUM 2 give mean 2 and add 2 to the
                // sum.
                T = Y[i] / SD[i] - VM[startVM - 1 + i];
                TT = T * T;
                VM[startVM - 1 + i] = VM[startVM - 1 + i] + T / SUM;
                S[startS - 1 + i] = S[startS - 1 + i] + TT - TT / SUM;
            }
        } // UPDMV()


        /// <summary>
        ///     Compute B = transpose(X)*Y, leaving out the observations in the prediction set.
        /// </summary>
        private void YXMULT(ref double[] B, double[] X, double[] Y, int N, int M, int[] LOUT, int NL)
        {
            double T = 0.0;
            int LEE = 0;
            for (int k = 1; k <= M; k++)
            {
                T = 0.0;
                LEE = N * (k - 1);
                // Starting from minus the held-out products and then adding every row leaves the
                // sum over training rows only.
                for (int i = 1; i <= NL; i++)
                {
                    // Subtract contributions of held-out observations.
                    T = T - X[LEE + LOUT[i]] * Y[LOUT[i]];
                }
                for (int j = 1; j <= N; j++)
                {
                    LEE = LEE + 1;
                    T = T + X[LEE] * Y[j];
                }
                B[k] = T;
            }
        } // YXMULT()


        /// <summary>
        ///     Compute Y = X * B.
        /// </summary>
        private void XBMULT(ref double[] Y, double[] X, double[] B, int N, int M)
        {
            double T = 0.0;
            int LEE = 0;
            // Products are formed for every row, held-out ones included, so the residual update in
            // CGLS also yields prediction residuals for them.
            for (int i = 1; i <= N; i++)
            {
                T = 0.0;
                LEE = i;
                for (int j = 1; j <= M; j++)
                {
                    T = T + X[LEE] * B[j];
                    LEE = LEE + N;
                }
                Y[i] = T;
            }
        } // XBMULT()


        /// <summary>
        ///     Copy vector Y into vector R, adding the held-out total divided by the number of retained observations.
        /// </summary>
        private void CENOUT(int N, double[] Y, ref double[] R, int[] LOUT, int NL)
        {
            double avy = 0.0;

            // After standardisation Y sums to zero, so the training rows average minus the
            // held-out sum over N-NL; adding that amount makes their mean zero. With NL 0, R is a
            // copy of Y.
            for (int i = 1; i <= NL; i++)
            {
                avy = avy + Y[LOUT[i]];
            }
            avy = avy / (N - NL);

            for (int i = 1; i <= N; i++)
            {
                R[i] = Y[i] + avy;
            }
        } // CENOUT()


        /// <summary>
        ///     Transform Y(startYR:startYR+N-1) into R, scaled using the NL observations in the hold-out set.
        /// </summary>
        /// <param name="startYR">starting value of both Y and R.</param>
        private void STAOUT(int N, double[] Y, ref double[] R, ref double S, int[] LOUT, int NL, int startYR)
        {
            // Calculate mean.
            double ONE = 1.0;
            double avy = 0.0;
            for (int i = 1; i <= NL; i++)
            {
                avy = avy + Y[startYR - 1 + LOUT[i]];
            }
            avy = avy / (N - NL);

            // Calculate sd.
            S = 0.0;
            // S becomes the training rows' sum of squares after the shift: all N shifted values
            // give 1 + N*avy^2 for a column with zero mean and unit sum of squares, minus the
            // held-out part. A value not above zero against 1 is replaced by 1.
            for (int i = 1; i <= NL; i++)
            {
                double TOP = Y[startYR - 1 + LOUT[i]] + avy;
                S = S + TOP * TOP;
            }
            S = ONE + N * avy * avy - S;
            if (S + ONE <= ONE) S = ONE;
            S = Math.Sqrt(S);

            // Calculate standardized data.
            for (int i = 1; i <= N; i++)
            {
                // The result has zero mean and unit sum of squares over the training rows.
                R[startYR - 1 + i] = (Y[startYR - 1 + i] + avy) / S;
            }
        } //STAOUT()


        /// <summary>
        ///     Set elements of vector X to constant VAL.
        /// </summary>
        private void INIT(ref double[] X, int N, double VAL)
        {
            // Only slots 1..N are set; slot 0 and anything past N keep their values.
            for (int i = 1; i <= N; i++)
                X[i] = VAL;
        } // INIT()


        /// <summary>
        ///     Set elements of vector X to constant VAL.
        /// </summary>
        private void INITF(ref double[] X, int N, double VAL)
        {
            for (int i = 1; i <= N; i++)
                X[i] = VAL;
        } // INITF()


        /// <summary>
        ///     Compute squared norm of vector Y, leaving out the NL elements listed in LOUT.
        /// </summary>
        private double ENORM(double[] Y, int N, int[] LOUT, int NL)
        {
            double ZZ = 0.0;
            // Full squared norm minus the listed entries; with NL 0 it is the whole norm.
            for (int i = 1; i <= N; i++)
            {
                double YY = Y[i];
                ZZ = ZZ + YY * YY;
            }
            for (int i = 1; i <= NL; i++)
            {
                double BRACE = Y[LOUT[i]];
                ZZ = ZZ - BRACE * BRACE;
            }
            return ZZ;
        } // ENORM()


        /// <summary>
        ///     Order the observation indices by their group labels in IX, returning them in IXX.
        /// </summary>
        private void ORDER(int M, ref int[] IX, ref int[] IXX)
        {
            int jlea = 0, iab = 0;

            for (int i = 1; i <= M; i++)
            {
                // Labels of magnitude 1000 or more are compressed to sign times (1000 +
                // |label|/10), so 2500 becomes 1250, keeping the key in range.
                jlea = IX[i];
                iab = Math.Abs(jlea);
                if (!(iab < 1000))
                {
                    jlea = jlea / iab * (1000 + iab / 10);
                }
                // The key (2000 - label)*2000 + i sorts larger labels first and equal labels by
                // index; label 2 at index 7 gives 3996007. The index is recovered as the key mod
                // 2000, which holds for indices below 2000.
                IXX[i] = (2000 - jlea) * 2000 + i;
            }

            ISORT(ref IXX, M);

            for (int i = 1; i <= M; i++)
            {
                // Integer division then multiplication removes the label part, leaving the index.
                IXX[i] = IXX[i] - IXX[i] / 2000 * 2000;
            }

        } // ORDER()


        /// <summary>
        ///     Sort integer array, ascending.
        /// </summary>
        private void ISORT(ref int[] IX, int N)
        {
            int L = 0, k = 0, kr = 0, lTemp = 0;
            int m = 0, k2 = 0, JJ = 0;

            // Heap sort on the 1-based array: this pass inserts each element into a max-heap by
            // moving it up past smaller parents at m/2.
            for (int i = 1; i <= N; i++)
            {
                m = i;
                L = IX[m];
                while (true)
                {
                    if (m == 1)
                    {
                        break;
                    }
                    k2 = m / 2;
                    k = IX[k2];
                    if (!(k < L))
                    {
                        break;
                    }
                    IX[m] = k;
                    m = k2;
                }
                IX[m] = L;
            }

            // Each pass moves the largest element to position JJ and sifts the displaced element
            // down from the root along the larger child, so the array ends in ascending order.
            JJ = N;
            while (JJ != 1)
            {
                L = IX[JJ];
                IX[JJ] = IX[1];
                JJ = JJ - 1;
                m = 1;
                k2 = 2;
                while (JJ - k2 >= 0)
                {
                    k = IX[k2];
                    if (JJ - k2 > 0)
                    {
                        lTemp = k2 + 1;
                        kr = IX[lTemp];
                        if (k < kr)
                        {
                            if (!(L < kr)) break;
                            IX[m] = kr;
                            m = lTemp;
                            k2 = m * 2;
                            continue;
                        }
                    }
                    if (!(L < k)) break;
                    IX[m] = k;
                    m = k2;
                    k2 = m * 2;
                }
                IX[m] = L;
            }
        } // ISORT()


        /// <summary>
        /// Conjugate gradient fit of a PLS1 regression for one hold-out set.
        /// </summary>
        /// <param name="NPLS">Number of PLS dimensions.</param>
        /// <param name="N">Number of observations (rows).</param>
        /// <param name="M">Number of variables (columns).</param>
        /// <param name="PRESS">Array to store PRESS values.</param>
        /// <param name="TNORM">Array for ||t[k]||^2.</param>
        /// <param name="LOUT">Array of labels for observations to be excluded from given run of predictions.</param>
        /// <param name="NL">Number of observations in LOUT.</param>
        private void CGLS(ref int NPLS, ref int[] ISTOR, ref bool[] LSTOR, ref int N, ref double[] R, ref double[] T, ref int M, ref double[] B, ref double[] G, ref double[] D, ref double[] X, ref bool FIXDIM, ref bool PRECIS, ref bool TESTSE, ref double[] PRESS, ref double[] BETA, ref double[] VARBET, ref double[] COEF, ref double[] RESI, ref double[] DMAHA, ref double[] TT, ref double[] TNORM, ref double[] ALFA, ref double[] GS, ref double[] S, ref double SUM, ref int[] LOUT, ref int NL)
        {
            double ONE = 0.0, ZERO = 0.0, PREV = 0.0, D2 = 0.0, TOP = 0.0, ALF = 0.0, BET = 0.0, DD = 0.0;
            int IS = 0, LEE = 0, ISK = 0, IVB = 0, LESIGN = 0;

            // LESIGN is positive for ordinary hold-out sets, negative for the test-set case and
            // zero when nothing is held out; it picks held-out rows or all rows for distances,
            // PRESS and residuals.
            if (TESTSE)
            {
                LESIGN = -NL;
            }
            else
            {
                LESIGN = NL;
            }

            ONE = 1.0;
            ZERO = 0.0;
            // Conjugate gradient least squares on the training rows starts from G = X'R, direction
            // D = G, coefficients B = 0 and PREV = |G|^2.
            YXMULT(ref G, X, R, N, M, LOUT, NL);
            PREV = ENORM(G, M, LOUT, 0);
            for (int i = 1; i <= M; i++)
            {
                B[i] = ZERO;
                D[i] = G[i];
            }

            ISK = 1;
            IS = 0;
            // One conjugate gradient step for each PLS dimension up to NPLS.
            for (int i = 1; i <= NPLS; i++)
            {
                // Running mean over hold-out sets of each step's direction divided by the column
                // scales, m values per dimension.
                if (LSTOR[4])
                {
                    LEE = (i - 1) * M + 1;
                    UPDM(ref COEF, D, S, M, SUM, LEE);
                }
                // TNORM keeps |XD|^2 over the training rows for this set; the step is skipped when
                // that value is negligible against 1.
                XBMULT(ref T, X, D, N, M);
                D2 = ENORM(T, N, LOUT, NL);
                TNORM[i] = D2;

                if (D2 + ONE > ONE)
                {
                    // Step length is |G|^2/|XD|^2, so PREV 4 and D2 2 give 2. B moves along D and
                    // R along XD on every row, turning held-out entries of R into prediction
                    // residuals; the new gradient's norm over the old one sets the next direction.
                    TOP = PREV / D2;
                    ALFA[i] = TOP;

                    for (int j = 1; j <= M; j++)
                    {
                        B[j] = B[j] + TOP * D[j];
                    }
                    for (int j = 1; j <= N; j++)
                    {
                        R[j] = R[j] - TOP * T[j];
                    }
                    YXMULT(ref G, X, R, N, M, LOUT, NL);
                    ALF = ENORM(G, M, LOUT, 0);
                    // A zero previous norm clears D instead of dividing by it.
                    if (PREV > ZERO)
                    {
                        BET = ALF / PREV;
                        for (int j = 1; j <= M; j++)
                        {
                            D[j] = G[j] + BET * D[j];
                        }
                    }
                    else
                    {
                        for (int j = 1; j <= M; j++)
                        {
                            D[j] = ZERO;
                        }
                    }
                    PREV = ALF;
                }

                // DMAHA adds T^2/D2 for each step, summed over steps and over hold-out sets.
                if (LESIGN > 0)
                {
                    for (int j = 1; j <= NL; j++)
                    {
                        int k = LOUT[j];
                        DMAHA[k] = DMAHA[k] + T[k] * T[k] / D2;
                    }
                }
                else
                {
                    for (int j = 1; j <= N; j++)
                    {
                        DMAHA[j] = DMAHA[j] + T[j] * T[j] / D2;
                    }
                }

                // In fixed-dimension mode nothing below runs before the final step.
                if (FIXDIM && i != NPLS)
                {
                    continue;
                }

                // PRESS[IS] adds this set's squared residuals after the IS-th evaluated step,
                // summed over sets.
                DD = 0.0;
                IS = IS + 1;
                if (LESIGN == 0)
                {
                    for (int j = 1; j <= N; j++)
                    {
                        double DDD = R[j];
                        DD = DD + DDD * DDD;
                    }
                    PRESS[IS] = PRESS[IS] + DD;
                }
                else
                {
                    for (int j = 1; j <= NL; j++)
                    {
                        double DDD = R[LOUT[j]];
                        DD = DD + DDD * DDD;
                    }
                    PRESS[IS] = PRESS[IS] + DD;
                }

                // Only steps listed in ISTOR, taken in order through ISK, store residuals and
                // coefficients.
                if (i != ISTOR[ISK]) continue;
                if (LSTOR[1])
                {
                    // Residuals of the ISK-th kept dimension go to the block starting after
                    // (ISK-1)*N.
                    LEE = (ISK - 1) * N;
                    if (LESIGN > 0)
                    {
                        for (int j = 1; j <= NL; j++)
                        {
                            int k = LOUT[j];
                            RESI[LEE + k] = R[k];
                        }
                    }
                    else
                    {
                        for (int j = 1; j <= N; j++)
                        {
                            RESI[LEE + j] = R[j];
                        }
                    }
                }

                // Fixed dimension with variances: running means of B over S go to BETA and packed
                // cross-product sums to VARBET; G serves as work space because no step follows.
                if (FIXDIM && LSTOR[3])
                {
                    UPDMC(ref VARBET, ref BETA, B, S, M, SUM, G);
                }
                else
                {
                    if (LSTOR[2] || LSTOR[3])
                    {
                        // Otherwise beta means start at (ISK-1)*M+1; sums of squares share that
                        // offset when variances are kept, else reuse slots 1..M.
                        LEE = (ISK - 1) * M + 1;
                        if (LSTOR[3])
                        {
                            IVB = LEE;
                        }
                        else
                        {
                            IVB = 1;
                        }
                        UPDMV(ref VARBET, ref BETA, B, S, ref M, ref SUM, IVB, LEE);
                    }
                }
                // ISK advances only after a kept dimension is stored, so ISTOR has to list
                // dimensions in rising order, which the constructor checks.
                ISK = ISK + 1;
            }
        } // CGLS()

        #endregion
    }
}
