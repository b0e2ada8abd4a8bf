/*
 * Wraps a KRL variable service to exchange the production-load handshake with the PLC: the request
 * flag and number, a description, the actual production number, a result code and a watchdog.
 * Getters read the live variable into a cached field. Setters write only when the value differs
 * from that cache, and they update the cache before writing. Every failure sets a shared error
 * flag, which CheckAccess resets and then reports after reading all six variables.
 */
using System;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.WopCore.SmartHmi.WopProduction.Plc
{
	/// <summary>
	/// Reads and writes the controller variables shared with the PLC. A failed access never throws:
	/// it sets the error flag, and getters return the last cached value, except RequestLoadProd and
	/// RequestProdNumber, which return false and -1.
	/// </summary>
	public class PlcVariablesAccess
	{
		const string VarRequestLoadProd = "X_HMILoadProduction_Ret.RequestLoadProd";
		const string VarRequestProdNumber = "X_HMILoadProduction_Ret.RequestProdNumber";
		const string VarDescription = "X_HMILoadProduction_Ret.Description[]";
		const string VarActualProdNumber = "X_HMILoadProduction_Ret.ActualProdNumber";
		const string VarStatus = "X_HMILoadProduction_Ret.Result";
		const string VarWatchdog = "X_HmiProd_Watchdog";
		IKRLVariables variablesService;
		/// <summary>
		/// Sent before each description write, so an empty or blank description leaves the
		/// controller string cleared.
		/// </summary>
		string ClearDesc = "STRCLEAR(X_HMILoadProduction_Ret.Description[])";
		/// <summary>
		/// The cached values below are returned when a read fails.
		/// </summary>
		string description;
		int actualProdNumber;
		PlcCodeResult status;
		bool watchdog;
		internal PlcVariablesAccess(IKRLVariables variablesService)
		{
			this.variablesService = variablesService;
		}
		/// <summary>
		/// Set by SetAccessError and by CheckAccess; only CheckAccess's return value reports it.
		/// </summary>
		bool hasErrorAccess;

		public bool RequestLoadProd
		{
			get
			{
				bool ret = false;
				try
				{
					ret = variablesService.ShowVar<bool>("", VarRequestLoadProd);
				}
				catch (Exception)
				{
					SetAccessError(VarRequestLoadProd);
				}
				return ret;
			}
		}

		public int RequestProdNumber
		{
			get
			{
				int ret = -1;
				try
				{
					ret = variablesService.ShowVar<int>("", VarRequestProdNumber);
				}
				catch (Exception)
				{
					SetAccessError(VarRequestProdNumber);
				}
				return ret;
			}
		}

		public string Description
		{
			get
			{
				try
				{
					// Quotes at the ends are stripped first, then whitespace. Example: "\" Part A
					// \"" becomes "Part A".
					description = variablesService.ShowVar<string>("", VarDescription).Trim(new char[] { '"' }).Trim();
				}
				catch (Exception)
				{
					SetAccessError(VarDescription);
				}
				return description;
			}
			set
			{
				if (description != value)
				{
					// The cache takes the new value before the write. A failed write therefore
					// still blocks a repeat set with the same value until a getter reads the
					// variable again.
					description = value;
					try
					{
						variablesService.ShowExpression(ClearDesc);
						if (!string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(description.Trim()))
						{
							// Non-blank text is written as a quoted KRL string literal. Example:
							// Part A is sent as "Part A" with its quotes.
							var strDescription = "\"" + description + "\"";
							variablesService.SetVar("", VarDescription, strDescription);
						}
					}
					catch (Exception)
					{
						SetAccessError(VarDescription);
					}
				}
			}
		}

		public int ActualProdNumber
		{
			get
			{
				try
				{
					actualProdNumber = variablesService.ShowVar<int>("", VarActualProdNumber);
				}
				catch (Exception)
				{
					SetAccessError(VarActualProdNumber);
				}
				return actualProdNumber;
			}
			set
			{
				if (actualProdNumber != value)
				{
					actualProdNumber = value;

					try
					{
						variablesService.SetVar("", VarActualProdNumber, actualProdNumber);
					}
					catch (Exception)
					{
						SetAccessError(VarActualProdNumber);
					}
				}
			}
		}

		public PlcCodeResult Status
		{
			get
			{
				try
				{
					// Any int is cast, including values that match no PlcCodeResult member.
					status = (PlcCodeResult)variablesService.ShowVar<int>("", VarStatus);
				}
				catch (Exception)
				{
					SetAccessError(VarStatus);
				}
				return status;
			}
			set
			{
				if (status != value)
				{
					status = value;
					try
					{
						variablesService.SetVar("", VarStatus, (int)status);
					}
					catch (Exception)
					{
						SetAccessError(VarStatus);
					}
				}
			}
		}

		/// <summary>
		/// Get or Set Watchdog
		/// </summary>
		public bool Watchdog
		{
			get
			{
				try
				{
					watchdog = variablesService.ShowVar<bool>("", VarWatchdog);
				}
				catch (Exception)
				{
					SetAccessError(VarWatchdog);
				}
				return watchdog;
			}
			set
			{
				if (watchdog != value)
				{
					watchdog = value;
					try
					{
						variablesService.SetVar("", VarWatchdog, watchdog);
					}
					catch (Exception)
					{
						SetAccessError(VarWatchdog);
					}
				}
			}
		}

		public void WatchdogProcced()
		{
			// Reading Watchdog refreshes the cache first, so the setter compares against the live
			// value. If that read fails, the old cached value decides whether true is written.
			if (Watchdog == false)
			{
				Watchdog = true;
			}
		}

		/// <summary>
		/// The first two reads go through their getters. The other four write straight into the
		/// cache fields, so values set earlier through the setters are overwritten with the
		/// controller's values. The first failure among those four skips the reads after it. The
		/// result is true only when all six reads succeed.
		/// </summary>
		public bool CheckAccess()
		{
			hasErrorAccess = false;

			var val1 = RequestLoadProd;
			var val2 = RequestProdNumber;
			try
			{
				//重新赋值，避免提前被Touch赋值而不会更新
				description = variablesService.ShowVar<string>("", VarDescription).Trim(new char[] { '"' }).Trim();
				actualProdNumber = variablesService.ShowVar<int>("", VarActualProdNumber);
				status = (PlcCodeResult)variablesService.ShowVar<int>("", VarStatus);
				watchdog = variablesService.ShowVar<bool>("", VarWatchdog);
			}
			catch (Exception)
			{
				hasErrorAccess = true;
			}

			return !hasErrorAccess;
		}

		private void SetAccessError(string var)
		{
			hasErrorAccess = true;
		}
	}
}
