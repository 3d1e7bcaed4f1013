/*
 * Holds three production coefficients, stored as doubles in a CStorageFolder. The constructor sets
 * each to 1.0 so a fresh instance leaves any product unchanged, and getCumulativeParams folds this
 * instance into an accumulator by multiplying in place.
 */
using Storage;

namespace Castle
{
	public class ProductionParams : IDeserialisable
	{
		private const string PP_PRODUCTION_TIME_COEFF		= "productionTime_Coeff";
		private const string PP_START_PRODUCTION_COST_COEFF	= "startProductionCost_Coeff";
		private const string PP_PRODUCTION_VALUE_COEFF		= "productionValue_Coeff";


		public double productionTime_Coeff { get; set; }
		
		public double startProductionCost_Coeff { get; set; }
		
		public double productionValue_Coeff { get; set; }


		public ProductionParams()
		{
			productionTime_Coeff = 1.0;
			startProductionCost_Coeff = 1.0;
			productionValue_Coeff = 1.0;
		}
		
		
		/// <summary>
		/// Multiplies data's coefficients by this instance's, so calling it for several instances
		/// on one accumulator built with the constructor yields their product; for example, time
		/// coefficients 0.8 and 0.5 give 0.4. A null accumulator is ignored.
		/// </summary>
		public void getCumulativeParams(ProductionParams data)
		{
			if (data == null)
				return;
			
			data.productionTime_Coeff *= this.productionTime_Coeff;
			data.startProductionCost_Coeff *= this.startProductionCost_Coeff;
			data.productionValue_Coeff *= this.productionValue_Coeff;
		}


		virtual public void Deserialize(CStorageFolder from, params object[] parameters)
		{
			// No default of 1.0 is passed here, unlike the constructor; what a missing key yields
			// depends on GetItemAsDouble.
			productionTime_Coeff = from.GetItemAsDouble(PP_PRODUCTION_TIME_COEFF);
			startProductionCost_Coeff = from.GetItemAsDouble(PP_START_PRODUCTION_COST_COEFF);
			productionValue_Coeff = from.GetItemAsDouble(PP_PRODUCTION_VALUE_COEFF);
		}
		
		virtual public void Serialize(CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new CStorageDouble(PP_PRODUCTION_TIME_COEFF, productionTime_Coeff));
			to.AddItem(new CStorageDouble(PP_START_PRODUCTION_COST_COEFF, startProductionCost_Coeff));
			to.AddItem(new CStorageDouble(PP_PRODUCTION_VALUE_COEFF, productionValue_Coeff));
		}
	}
}
