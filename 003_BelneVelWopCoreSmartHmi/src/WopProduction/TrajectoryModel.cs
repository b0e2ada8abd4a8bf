/*
 * Presents one production trajectory in the HMI, with titles, last change time and sharing details
 * taken from its KRL module's .src file and the production database. The constructor stores the
 * trajectory and view model, takes the view model's database, builds the file info once and calls
 * Refresh. Refresh derives every displayed value and writes it through private setters. Those
 * setters raise a change notification only when the value actually differs. Refresh logs any
 * exception through the view model's trace and swallows it.
 */
using BelneVel.KrcFileLib;
using BelneVel.Common.ResourceAccess;
using BelneVel.WopCore.Common.Production;
using BelneVel.WopCore.SmartHmi.Utils;
using System;
using System.Linq;

namespace BelneVel.WopCore.SmartHmi.WopProduction
{
   using BelneVel.CoreUtil.Windows;
   using BelneVel.WopCore.Common.Utils;

   public class TrajectoryModel : NotifyPropertyChanged
   {
      /// <summary>
      /// Built once in the constructor from the module path; Refresh reads comment and write time
      /// from it on each call.
      /// </summary>
      KRCFileInfo Krcfileinfo = null;

      private bool hasComment;

      private string primaryTitle;

      private string secondTitle;

      private DateTime lastModify;

      private bool isCommonTraj;

      private string commonProductions;

      //Constructor
      public TrajectoryModel(WopProductionViewModel productionViewModel, TrajectoryBase trajectory)
      {
         this.Trajectory = trajectory;
         this.ProductionViewModel = productionViewModel;
         this.DataBase = productionViewModel.DataBase;

         // The module path has no extension, so a path "Welds/T1" is looked up as "Welds/T1.src".
         this.Krcfileinfo = new KRCFileInfo(trajectory.KrcModulPath + ".src");

         // Runs after every property above is assigned, because Refresh reads Trajectory, DataBase
         // and ProductionViewModel.
         this.Refresh();
      }

      public WopProductionViewModel ProductionViewModel { get; }

      public IIndexedResourceAccessor Resources
      {
         get { return this.ProductionViewModel.Resources; }
      }


      private AdvancedPrettyTraceSource trace
      {
         get { return this.ProductionViewModel.trace; }
      }

      public TrajectoryBase Trajectory { get; }

      public DataProduction DataBase { get; }

      public bool HasComment
      {
         get
         {
            return this.hasComment;
         }

         private set
         {
            if (this.hasComment != value)
            {
               this.hasComment = value;
               this.FirePropertyChanged("HasComment");
            }
         }
      }

      public string PrimaryTitle
      {
         get
         {
            return this.primaryTitle;
         }

         private set
         {
            if (this.primaryTitle != value)
            {
               this.primaryTitle = value;
               this.FirePropertyChanged("PrimaryTitle");
            }
         }
      }

      public string SecondTitle
      {
         get
         {
            return this.secondTitle;
         }

         private set
         {
            if (this.secondTitle != value)
            {
               this.secondTitle = value;
               this.FirePropertyChanged("SecondTitle");
            }
         }
      }

      public DateTime LastModify
      {
         get
         {
            return this.lastModify;
         }

         private set
         {
            if (this.lastModify != value)
            {
               this.lastModify = value;
               this.FirePropertyChanged("LastModify");
            }
         }
      }

      public String Folder
      {
         get { return this.Trajectory?.RelativeFolder; }
      }

      public bool IsCommonTraj
      {
         get
         {
            return this.isCommonTraj;
         }

         private set
         {
            if (this.isCommonTraj != value)
            {
               this.isCommonTraj = value;
               this.FirePropertyChanged("IsCommonTraj");
            }
         }
      }

      public string CommonProductions
      {
         get
         {
            return this.commonProductions;
         }

         private set
         {
            if (this.commonProductions != value)
            {
               this.commonProductions = value;
               this.FirePropertyChanged("CommonProductions");
            }
         }
      }

      public void Refresh()
      {
         try
         {
            string comment = "";
            if (this.Krcfileinfo != null && this.Krcfileinfo.Exists)
            {
               comment = this.Krcfileinfo.KRLModulInfo.Comment;
               // When the file does not exist, LastModify keeps its previous value, which is
               // default(DateTime) on first load.
               this.LastModify = this.Krcfileinfo.LastWriteTime;

               if (!string.IsNullOrEmpty(comment))
               {
                  // A comment "  Seam A " becomes "Seam A". A comment of only spaces trims to "",
                  // so the check below treats it as no comment.
                  comment = comment.Trim();
               }
            }

            // Without a comment the trajectory name is the main title. With one, the comment leads
            // and the name moves to the second title.
            if (string.IsNullOrEmpty(comment))
            {
               this.PrimaryTitle = this.Trajectory.Name;
               this.SecondTitle = "";
               this.HasComment = false;
            }
            else
            {
               this.PrimaryTitle = comment;
               this.SecondTitle = this.Trajectory.Name;
               this.HasComment = true;
            }

            // IsCommonTraj is only ever set to true here; for other trajectory types it keeps its
            // current value.
            if (this.Trajectory is GlobalTrajectory)
            {
               this.IsCommonTraj = true;

               var prods = this.DataBase.ProductionRepository
                  .Productions
                  .Where(prod => prod.IsCalledTrajectory(this.Trajectory));

               // Joins the names of every production calling this trajectory. With "A", "B" and
               // "C" the result builds up as "A", then "A, B", then "A, B, C"; with none it is "".
               this.CommonProductions = prods.Aggregate("", (accu, cur) => string.IsNullOrEmpty(accu) ? cur.Name : accu + ", " + cur.Name);
            }
         }
         catch (Exception ex)
         {
            // Properties assigned before the exception keep their new values; the rest stay as
            // they were.
            this.ProductionViewModel.trace.WriteException(ex, "[TrajectoryModel] - Refresh");
            return;
         }
      }
   }
}
