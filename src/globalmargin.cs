/*
 * Holds shared state for a partial reporting class: eight public DataTable fields that start null,
 * three header strings and a disposal flag.
 */
namespace globalmarginreporting {
    using BLL;
    using Microsoft.VisualBasic;
    using System.Data;
    using System.Dynamic;
    
    
    public partial class globalmargin : BllDisposable {
        
        private bool isDisposed;
        
        public DataTable tblClfinance;

        public DataTable tblPoavalue;

        public DataTable tblBentopool;

        public DataTable tblDemvalue;

        public DataTable tblLedger;

        public DataTable tblLedger2;

        public DataTable tblPeakLedger;

        public DataTable tblCuspapledge;

        /// <summary>
        /// The headers start as empty strings, not null, so reading one before it is assigned gives
        /// an empty value.
        /// </summary>
        public string gcNcdexheader = string.Empty;
        
        public string gcNmceHeader = string.Empty;
        
        public string gcIcexheader = string.Empty;
    }
}
