/*
 * Collects string keys for the movement inline form and extension methods that turn stored text
 * back into enum values. The Field keys name generated form fields and the Param keys name entries
 * in the parameter store, so a field and its value use two different keys. Each To... method calls
 * Enum.Parse case-insensitively and returns one fixed value when parsing throws, so null, empty or
 * unknown text never raises an exception to the caller. Enum.Parse also accepts numeric text, so
 * "7" yields the value 7 even when no member has that value.
 */
using System;
using BelneVel.Krl;
using BelneVel.Common.Technology.InlineFormGeneration;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl.Formatting.Identifiers;

namespace BelneVel.SeldeTra.SmartHmi.Common
{
    static class Declare
    {
        public const string toto = "ttoottoo";
        #region ParametersInlineForm

        // SoftkeyBars
        public const string SoftKeyBarDefaultKey = "Default";
        public const string SoftKeyBarWithHelpPointKey = "WopMovement.TouchUpHelpTargetSoftKeyBar";
        public const string SoftKeyBarTouchUpKey = "WopMovement.TouchUpSoftKeyBar";

        // In Field
        public const string FieldMotionTypeKey = "FieldMotionType";
        public const string FieldPointTypeKey = "FieldPointType";
        public const string FieldCoordinatedTypeKey = "FieldCoordinatedType";

        public const string FieldHelpPointKey = "FieldHelpPoint";
        public const string FieldEndPointKey = "FieldEndPoint";
        public const string FieldVelKey = "FieldVel";
        public const string FieldAccKey = "FieldAcc";
        public const string FieldVarToolKey = "FieldVarTool";
        public const string FieldVarBaseKey = "FieldVarBase";
        public const string FieldValueParamKey = "FieldValueParam";
        public const string FieldBaseIndexKey = "FieldBase";
        public const string FieldToolIndexKey = "FieldTool";

        public const string FieldIsGlobalKey = "FieldGlobal";
        public const string FieldIsExternalTcpKey = "FieldExternalTcp";


        public const string FieldContKey = "FieldCont";
        public const string FieldBlendKey = "FieldBlend";
        public const string FieldBlendModeKey = "FieldBlendMode";

        public const string FieldPointWithOptionsKey = "FieldPointWithOptions";
        public const string FieldWithExtAxisKey = "FieldWithExtAxis";
        public const string FieldWithStatusTurnKey = "FieldWithStatusTurn";

        public const string FieldOriTypeKey = "FieldOriType";
        public const string FieldCircOriTypeKey = "FieldCircOriType";


        // Values
        public const string ParamMotionTypeKey = "MoveType";
        public const string ParamPointTypeKey = "PointType";
        public const string ParamCoordsTypeKey = "CoordsType";
        public const string ParamEndPointKey = "EndPoint";
        public const string ParamHelpPointKey = "HelpPoint";

        public const string ParamBaseIndexKey = "Base";
        public const string ParamToolIndexKey = "Tool";
        public const string ParamIsGlobalKey = "IsGlobal";
        public const string ParamIsExternalTcpKey = "ExternalTcp";

        public const string ParamVelKey = "Vel";
        public const string ParamAccKey = "Acc";
        public const string ParamContKey = "Cont";
        public const string ParamBlendKey = "Blend";
        public const string ParamBlendModeKey = "BlendMode";

        public const string ParamWithExtAxisKey = "WithExtAxis";
        public const string ParamWithStatusTurnKey = "WithStatusTurn";

        public const string ParamOriTypeKey = "Ori";
        public const string ParamCircOriTypeKey = "COri";
        public const string ParamCollDetectKey = "CollDetect";
        public const string ParamPointWithOptionsKey = "PointWithOptions";


        #endregion

        /// <summary>
        /// Used as a string extension, for example "cdis".ToBlendingMode(). The match ignores case,
        /// so "cdis" and "CDIS" give the same member, and any failure gives CDIS.
        /// </summary>
        public static BlendingMode ToBlendingMode(this string text)
        {
            BlendingMode result;
            try
            {
                result = (BlendingMode)Enum.Parse(typeof(BlendingMode), text, true);
            }
            catch (Exception)
            {
                // Reached for null text (ArgumentNullException) as well as for empty text or
                // unknown names (ArgumentException).
                result = BlendingMode.CDIS;
            }
            return result;
        }

        /// <summary>
        /// Text that cannot be parsed falls back to TYP_PTP.
        /// </summary>
        public static MotionType ToMotionType(this string text)
        {
            MotionType result;
            try
            {
                result = (MotionType)Enum.Parse(typeof(MotionType), text, true);
            }
            catch (Exception)
            {
                result = MotionType.TYP_PTP;
            }
            return result;
        }

        /// <summary>
        /// Falls back to Positive on any parse failure.
        /// </summary>
        public static RelativeDirection ToRelativeDirection(this string text)
        {
            RelativeDirection result;
            try
            {
                result = (RelativeDirection)Enum.Parse(typeof(RelativeDirection), text, true);
            }
            catch (Exception)
            {
                result = RelativeDirection.Positive;
            }
            return result;
        }

        /// <summary>
        /// Text that cannot be parsed gives TYP_E6POS, the same type as PointModel.defaultType.
        /// </summary>
        public static PositionType ToPositionType(this string text)
        {
            PositionType result; 
            try
            {
                result = (PositionType)Enum.Parse(typeof(PositionType), text, true);
            }
            catch (Exception)
            {
                result = PositionType.TYP_E6POS;
            }
            return result;
        }

        /// <summary>
        /// Falls back to Cartesian, the same value that OptionsStructure.Initialise sets as
        /// CoordsType.
        /// </summary>
        public static CoordinatesType ToCoordinatesType(this string text)
        {
            CoordinatesType result;
            try
            {
                result = (CoordinatesType)Enum.Parse(typeof(CoordinatesType), text, true);
            }
            catch (Exception)
            {
                result = CoordinatesType.Cartesian;
            }
            return result;
        }

        /// <summary>
        /// Falls back to Var on any parse failure.
        /// </summary>
        public static OriType ToOriType(this string text)
        {
            OriType result;
            try
            {
                result = (OriType)Enum.Parse(typeof(OriType), text, true);
            }
            catch (Exception)
            {
                result = OriType.Var;
            }
            return result;
        }

        /// <summary>
        /// Falls back to Base on any parse failure.
        /// </summary>
        public static CircType ToCircType(this string text)
        {
            CircType result;
            try
            {
                result = (CircType)Enum.Parse(typeof(CircType), text, true);
            }
            catch (Exception)
            {
                result = CircType.Base;
            }
            return result;
        }

        /// <summary>
        /// Falls back to WITHSTURN on any parse failure.
        /// </summary>
        public static StatusTurnType ToStatusTurnType(this string text)
        {
            StatusTurnType result;
            try
            {
                result = (StatusTurnType)Enum.Parse(typeof(StatusTurnType), text, true);
            }
            catch (Exception)
            {
                result = StatusTurnType.WITHSTURN;
            }
            return result;
        }
        /// <summary>
        /// Falls back to WITHEXTAXIS on any parse failure.
        /// </summary>
        public static ExternalAxisType ToExternalAxisType(this string text)
        {
            ExternalAxisType result;
            try
            {
                result = (ExternalAxisType)Enum.Parse(typeof(ExternalAxisType), text, true);
            }
            catch (Exception)
            {
                result = ExternalAxisType.WITHEXTAXIS;
            }
            return result;
        }

    }
}
