using System.Collections.Generic;
using UnityEngine;

namespace Graphics
{
	/// <summary>
	/// Класс ПУЛа материалов для GPU батчинга, запихивать сюда только материалы которые можно свободно кешироватьв памяти 
	/// ВНИМАНИЕ [Не забывай регистрировать материалы под которые нужен ПУЛ !!!!]
	/// </summary>
	internal class UnityMaterialPool
	{
		/// <summary>
		/// Регистрация материала в ПУЛе
		/// </summary>
		public static bool RegistrateMaterial(Material material)
		{
			// Pools are keyed by shader name. A second material with the same shader is rejected,
			// and the first one registered stays the template.
			if (material != null && material.shader != null && material.shader.name != null && vPoolsList.ContainsKey(material.shader.name) == false)
			{
				Pool pool = new Pool();

				pool.material = material;
				vPoolsList.Add(material.shader.name, pool);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Создание из ПУЛа с переносом
		/// </summary>
		public static Material Create(string sShaderName)
		{
			// Проверка на наличие пула
			if (vPoolsList.ContainsKey(sShaderName) == true)
			{
				Pool pool = vPoolsList[sShaderName];
				if (pool.vList.Count == 0)
				{
					// With an empty pool, a copy of the template material is returned.
					return new Material(pool.material);
				}
				
				// Отдаем пользователю последник спулленых
				Material _material = pool.vList[pool.vList.Count - 1];
				pool.vList.RemoveAt(pool.vList.Count - 1);
				return _material;
			}

			// Для незарегистрированных шейдеров пула нет
			return null;
		}


		/// <summary>
		/// Высвобождение
		/// </summary>
		public static bool Free(Material material)
		{
			if (material != null && material.shader != null)
			{
				string sShaderName = material.shader.name;
				if (vPoolsList.ContainsKey(sShaderName) == true)
				{
					// Materials are accepted back with no duplicate check, so freeing the same
					// material twice can hand it out twice.
					vPoolsList[sShaderName].vList.Add(material);
					return true;
				}
				// Если нету не чего страшного
			}
			return false;
		}




		/// <summary>
		/// Локальный ПУЛ
		/// </summary>
		private class Pool
		{
			public Material material;
			public List<Material> vList = new List<Material>();
		}

		/// <summary>
		/// Собственно ПУЛЫ
		/// </summary>
		static Dictionary<string, Pool> vPoolsList = new Dictionary<string, Pool>();







	}
}
