using UnityEngine;
using Gui;

/// <summary>
/// Компонент котроллера тестовой формы
/// </summary>
public class TestComponent : MonoBehaviour
{
	/// <summary>
	/// Конструктор
	/// </summary>
	public TestComponent()
	{
	}
	
	/// <summary>
	/// Внутроигровая функция инициализации компонента (классическое состояние компонента - 
	/// когда он прицеплен к GameObject)
	/// </summary>
	void Start()
	{
		// Activates the panel by name when the component starts and forces one state update.
		Form aForm = Gui.Manager.Singleton.ActivateForm("TestPanel");
		aForm.UpdateState();
	}
	
	/// <summary>
	/// Внутроигровая функция обновления компонента (по кругу вызывается в процессе игры)
	/// </summary>
	void Update()
	{
	}
}
