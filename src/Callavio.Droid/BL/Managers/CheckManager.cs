/*
 * Records the two signatures of a check at an operation point, and reads or deletes stored checks.
 * InsertClientCheck stores a new check in ClientCheck status with a fresh GUID as PublicId. It
 * then links the business events being checked at that point to the check through their CheckId,
 * and asks BusinessEventsManager to move them on. UpdateSupplierCheck later takes the newest
 * ClientCheck of the same point and moves it to SupplierCheck. Reads return copies of the
 * repository's lists, and deleting a check also removes its picture file from the check pictures
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Callavio.DAL;

namespace Callavio.BL.Managers
{
    public class CheckManager
    {
        public CheckManager()
        {
        }

        //#############################################################
        // GET METHODS
        //#############################################################
        public static Checks GetCheck(int id)
        {
            return DataBaseRepository.GetCheck(id);
        }

        public static List<Checks> GetChecks()
        {
            return new List<Checks>(DataBaseRepository.GetChecks());
        }

        public static List<Checks> GetChecks(string operationPoint, List<Checks.CheckContextStatus> statusList)
        {
            // Status is stored as an int, so the enum values are converted once for the Contains
            // test below.
            List<int> StatusList = new List<int>();
            if (statusList != null)
            {
                foreach (Checks.CheckContextStatus status in statusList)
                {
                    StatusList.Add((int)status);
                }
            }

            // A null statusList matches every status, while an empty list matches none. The
            // operation point must be equal in both cases.
            return GetChecks().FindAll(Whr => Whr.OperationPoint == operationPoint && (statusList == null || StatusList.Contains(Whr.Status)));
        }

        //#############################################################
        // CHECK METHODS
        //#############################################################

        // client signature: the check is stored, the business events of the operation point are bound to it and moved on
        public static int InsertClientCheck(string operationPoint, string comment, double latitude, double longitude)
        {
            // the description is made before the business events move on
            string description = BusinessEventsManager.GetOperationPointCheckDescription(operationPoint);

            Checks check = new Checks();
            // A new GUID is the check's PublicId and also names its picture, for example
            // '<guid>.png', which DeleteCheck later looks for in the check pictures folder.
            check.PublicId = Guid.NewGuid().ToString();
            check.Status = (int)Checks.CheckContextStatus.ClientCheck;
            check.OperationPoint = operationPoint;
            check.OperationDescription = description;
            check.ClientCheckDate = DateTime.Now;
            check.ClientComments = comment;
            check.PictureFileName = string.Format("{0}.png", check.PublicId);
            check.GpsLatitude = latitude;
            check.GpsLongitude = longitude;
            check.GpsTown = "";

            // The check is stored before the events are linked to its PublicId.
            int checkId = DataBaseRepository.SaveChecks(check);

            // Each event listed for checking at this point gets the check's PublicId as CheckId
            // and is saved, before CheckBusinessEvents moves the point's events on.
            foreach (BusinessEvents be in BusinessEventsManager.GetBusinessEvents(BusinessEventsManager.WorkingContextType.Checking, operationPoint))
            {
                be.CheckId = check.PublicId;
                BusinessEventsManager.SaveBusinessEvent(be);
            }
            BusinessEventsManager.CheckBusinessEvents(operationPoint);

            LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Signature client {0} : {1}", operationPoint, description));

            return checkId;
        }

        // driver signature: the last client check of the operation point is ended (it can be sent)
        public static int UpdateSupplierCheck(string operationPoint, string comment)
        {
            List<Checks.CheckContextStatus> status = new List<Checks.CheckContextStatus>();
            status.Add(Checks.CheckContextStatus.ClientCheck);

            // The client check with the highest Id is taken, so when the client signed a point
            // twice, only its newest check gets the driver signature.
            Checks check = GetChecks(operationPoint, status).OrderByDescending(Odr => Odr.Id).FirstOrDefault();
            if (check != null)
            {
                check.SupplierComments = comment;
                check.SupplierCheckDate = DateTime.Now;
                check.Status = (int)Checks.CheckContextStatus.SupplierCheck;

                // The same row is updated: its PublicId is unchanged, so SaveChecks treats it as
                // the same entity.
                int checkId = DataBaseRepository.SaveChecks(check);
                LogsManager.InsertLog(Logs.LogsType.AppInfo, string.Format("Signature chauffeur {0} : {1}", operationPoint, check.OperationDescription));
                return checkId;
            }

            LogsManager.InsertLog(Logs.LogsType.AppError, string.Format("Signature chauffeur {0} : pas de signature client", operationPoint));
            // 0 tells the caller that no client check was waiting; an error log row records it.
            return 0;
        }

        //#############################################################
        // INSERT UPDATE DELETE
        //#############################################################
        public static int DeleteCheck(int id)
        {
            Checks check = GetCheck(id);
            // The picture is removed first when the check and its file name exist. The row delete
            // runs in every case and returns 0 when nothing matched.
            if (check != null && !string.IsNullOrEmpty(check.PictureFileName))
            {
                string picture = Path.Combine(DroidSystemManager.GetCheckPicturesFolder(), check.PictureFileName);
                if (File.Exists(picture))
                {
                    File.Delete(picture);
                }
            }
            return DataBaseRepository.DeleteChecks(id);
        }
    }
}
