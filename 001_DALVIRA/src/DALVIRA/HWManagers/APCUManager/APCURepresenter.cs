/*
 * Holds the manager handle and exposes the APCU preselector filter items, sweep parameters and IF2
 * table. Their backing values come in through the static import of APCUsCommonRoutines, so every
 * instance reads and writes the same data. SetupATTables first initialises DPParameters with the
 * manager and then fills the IF2 and preselector tables. It does this once; later calls only
 * return the flag.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using VelleVo.FPGADevice.SharedModules.Hardware;
using System;
using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;

namespace DALVIRA.HWManagers.APCUManager
{
    public class APCURepresenter : IArtifact
    {

        private IManager myManager = null;

        public String Type => "apcu";
        public String ID => "device_representer";
        public String Parameter => "";
        public event EventHandler OnArtifactEvent;


        public APCURepresenter(IManager pManager)
        {
            myManager = pManager;
        }
        public int PresFilters_BandsFiltersFirstIndex = 2;
        public int PresFilters_BandsFiltersYIG30FirstIndex = 265;

        public sPresItemData[] PresFilters
        {
            [MethodMark]
            get { return m_PresFilters; }
            [MethodMark]
            set { m_PresFilters = value; }
        }

        public sSweepParameters SweepParameters
        {
            [MethodMark]
            get { return mSweepParameters; }
            [MethodMark]
            set { mSweepParameters = value; }
        }


        [MethodMark]
        public void SetSweepParametersIDPTable(sSweepIDPBand[] pSweepIDPBand)
        {
            mSweepParameters.SweepIDPsTable = pSweepIDPBand;
        }


        public sIFItemDataWP1[] IF2TableWP1 => m_IF2TableWP1;
        /// <summary>
        /// Reports isInitedSPI, a separate flag that SetupATTables does not set.
        /// </summary>
        public bool mATReady
        {
            [MethodMark]
            get { return isInitedSPI; }
        }

        [MethodMark]
        public bool SetupATTables()
        {
            // The check and the set of isInitedTables both happen inside this lock, so two callers
            // on this instance cannot both run the initialisation.
            lock (this)
            {
                if (!isInitedTables)
                {
                    DPParameters.Init(myManager);

                    //qui inizializzo la roba dell'if:
                    APCUCoefficients vCoeff = new APCUCoefficients();
                    // Both tables are passed by ref, so the coefficient loader can replace the
                    // arrays held in the shared fields.
                    vCoeff.APCUCoefficients2(ref m_IF2TableWP1, ref m_PresFilters);
                    // Set only after both steps return, so an exception in DPParameters.Init or in
                    // the coefficient load leaves the flag false and the next call tries again.
                    isInitedTables = true;
                }
            }
            return isInitedTables;
        }
    }
}
