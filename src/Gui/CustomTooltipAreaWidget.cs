using System;
using Common;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Виджет области с наводимой на него кастомной подсказкой.
    /// </summary>
    public class CustomTooltipAreaWidget : Widget
    {
        #region Constants

        /// <summary>
        /// Имя класса.
        /// </summary>
        public const string TypeName = "custom_tooltip_area";

        #endregion

        #region Fields

        [BindAttribute("delay")]
        private float _delay = 0;

        private CustomTooltip _tooltip = new CustomTooltip();

        private int _showRequest;

        #endregion Fields

        #region Events

        /// <summary>
        /// Событие, вызываемое при нажатии на виджет.
        /// </summary>
        public event Action<KeyCode, Geom2d.Vector, int> clicked;

        /// <summary>
        /// Событие, вызываемое при наведении курсора мыши в область виджета.
        /// </summary>
        public event Action mouseEntered;

        /// <summary>
        /// Событие, вызываемое при выводе курсора мыши за границу виджета.
        /// </summary>
        public event Action mouseLeaved;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        public CustomTooltipAreaWidget()
        {
            if (this.GetType() == typeof(CustomTooltipAreaWidget))
            {
                Reset();
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Всплывающая подсказка.
        /// </summary>
        public CustomTooltip tooltip
        {
            get { return _tooltip; }
            private set { _tooltip = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Получает имя класса
        /// </summary>
        /// <returns>Имя класса</returns>
        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Вызывается при добавление виджета в родительский виджет.
        /// </summary>
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The tooltip's owner is set each time this widget is added to a parent.
            tooltip.owner = this;
        }

        /// <summary>
        /// Вызывается при добавлении одного из дочерних виджетов. 
        /// </summary>
        /// <param name="widget">Дочерний виджет.</param>
        public override void OnChildAdded(Widget widget)
        {
            base.OnChildAdded(widget);

            // Children are hidden because they only act as templates; clones of them are shown
            // inside the tooltip on hover.
            if (widget == null || tooltip == null)
                return;

            widget.Visible = false;
        }

        /// <summary>
        /// Вызывается при удалении одного из дочерних виджетов.
        /// </summary>
        /// <param name="widget">Дочерний виджет.</param>
        public override void OnChildRemoved(Widget widget)
        {
            base.OnChildRemoved(widget);

            if (widget == null)
                return;

            // A removed child becomes visible again, undoing the hiding done in OnChildAdded.
            widget.Visible = true;
        }

        /// <summary>
        /// Вызывается, когда курсор попал в область виджета.
        /// </summary>
        public override void MouseEnter()
        {
            base.MouseEnter();

            // Content is rebuilt from the children on every enter, so changes to the children show
            // up in the next tooltip.
            tooltip.content.Clear();

            ForEachChild(false, widget =>
            {
                var cloned = widget.Clone();
                tooltip.content.Add(cloned);
                // Clones carry the templates' hidden state, so each clone is made visible
                // explicitly.
                cloned.Visible = true;
            });

            // Showing waits _delay seconds through the command queue, while MouseLeave hides at
            // once. With a delay of 0 the show is still posted rather than run inline.
            var request = ++_showRequest;
            CommandManager.Singleton.Post(delegate { if (request == _showRequest) tooltip.show(); }, null, null, _delay);
            RaiseMouseEnteredEvent();
        }

        /// <summary>
        /// Вызывается, когда курсор выходит за пределы виджета. 
        /// </summary>
        public override void MouseLeave()
        {
            base.MouseLeave();
            _showRequest++;
            tooltip.hide();
            RaiseMouseLeavedEvent();
        }

        /// <summary>
        /// Вызывается при щелчке в пределах виджета с помощью мыши.
        /// </summary>
        /// <param name="key">Клавиша мыши, на которую произведен щелчок.</param>
        /// <param name="pos">Положение курсора.</param>
        /// <param name="clickCount">Число щелчков.</param>
        public override void MouseButtonClick(KeyCode key, Geom2d.Vector pos, int clickCount)
        {
            base.MouseButtonClick(key, pos, clickCount);
            // Subscribers receive the same key, position and click count that the base handler
            // got.
            RaiseClickedEvent(key, pos, clickCount);
        }

        private void RaiseClickedEvent(KeyCode key, Geom2d.Vector pos, int clickCount)
        {
            if (clicked != null)
                clicked(key, pos, clickCount);
        }

        private void RaiseMouseEnteredEvent()
        {
            if (mouseEntered != null)
                mouseEntered();
        }

        private void RaiseMouseLeavedEvent()
        {
            if (mouseLeaved != null)
                mouseLeaved();
        }
        #endregion Methods
    }
}
