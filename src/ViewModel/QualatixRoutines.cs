namespace SOLVOVIO.ViewModel
{ // RB050034 class

    // Routines from Qualatix without dependencies on the application. 
   /// <summary>
   /// Summary description for QualatixRoutines.
   /// </summary>
  internal class  QualatixRoutines
    {
        /// <summary>
        /// Has no members. Only the parameterless constructor exists.
        /// </summary>
        public QualatixRoutines()
        {
      
        }
    }
    }
