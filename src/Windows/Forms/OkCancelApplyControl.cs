/*
 * Turns three buttons into one control that raises a single ButtonClicked event saying which
 * button was pressed. Button enabled states hold the control's state: an enabled OK button means
 * the data is valid, and an enabled Apply button means it has changed. Setting IsValid sets both
 * states together, while IsChanged only takes effect when the control is valid. Changing Buttons
 * hides the unselected buttons, moves the rest to the left and shrinks the control's width to fit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms {
		/// <summary>
		/// This control is used to provide OK, Cancel and Apply 
		/// buttons together on a single control.  This is meant
		/// to be used by multiple controls that have to provide the
		/// same functionality.
		/// </summary>
		[DefaultEvent("ButtonClicked")]
		public class OkCancelApplyControl : UserControl
		{
			/// <summary>
			/// Gap in pixels between neighbouring buttons; it is also subtracted once from the
			/// final width, since no gap follows the last button.
			/// </summary>
			private const int ButtonSpacing = 6;

			private Button bu_ok;
			private Button bu_cancel;
			private Button bu_apply;

			#region Public Properties
            /// <summary>
            /// Gets or sets whether this control is changed.
            /// </summary>
            [DefaultValue(false)]
            public bool IsChanged
            {
                // There is no field behind this property: it is read back from the Apply button,
                // so setting IsValid also changes what IsChanged reports.
                get { return bu_apply.Enabled; }
                set
                {
                    // While the control is invalid the value is dropped, so setting IsChanged to
                    // true before IsValid is true leaves Apply disabled.
                    if (IsValid)
                        bu_apply.Enabled = value;
                }
            }

			/// <summary>
			/// Gets or sets whether an object is in a valid state.
			/// </summary>
			public bool IsValid
			{
				get { return bu_ok.Enabled; }
				set 
				{
					// The check means that setting the same validity again does not reset Apply,
					// so a change flag already cleared by IsChanged stays cleared.
					if(bu_ok.Enabled != value)
					{
						bu_ok.Enabled = value;
						// Becoming valid also enables Apply, so a control that has just become
						// valid reports IsChanged as true; becoming invalid disables both buttons.
						bu_apply.Enabled = value;
					}
				}
			}

			/// <summary>
			/// All three flags are set by default, matching the designer layout, which is why
			/// nothing is laid out until Buttons is changed.
			/// </summary>
			private OkCancelApplyButtons _buttons = (OkCancelApplyButtons.Ok | OkCancelApplyButtons.Cancel | OkCancelApplyButtons.Apply);
			/// <summary>
			/// Gets or sets which buttons are visible.
			/// </summary>
			public OkCancelApplyButtons Buttons
			{
				get { return _buttons; }
				set
				{
					if(_buttons != value)
					{
						_buttons = value;
						LayoutButtons();
					}
				}
			}
			#endregion

			#region Constructors and Destructors

			/// <summary>
			/// creates a new instance of OkCancelApplyControl.
			/// </summary>
			public OkCancelApplyControl()
			{
				InitializeComponent();
			}

			#endregion
			
			#region Private Methods

			/// <summary>
			/// Layout the buttons depending on visibility.
			/// </summary>
			private void LayoutButtons()
			{
				SuspendLayout();
				int x = 0;
				x = LayoutIfEnabled(x, bu_ok, OkCancelApplyButtons.Ok);
				x = LayoutIfEnabled(x, bu_cancel, OkCancelApplyButtons.Cancel);
				x = LayoutIfEnabled(x, bu_apply, OkCancelApplyButtons.Apply);
				// With all three 75-pixel buttons shown, x ends at 3 × (75 + 6) = 243, giving a
				// width of 237, the designer size; with no buttons shown, x is 0 and Math.Max
				// keeps the width at 0 rather than -6.
				Width = Math.Max(0, x - ButtonSpacing);
				ResumeLayout();
			}

			/// <summary>
			/// Helper to layout buttons if they are enabled.
			/// </summary>
			private int LayoutIfEnabled(int x, Button bu_ctrl, OkCancelApplyButtons button)
			{
				// A button is placed only if its flag is set in Buttons; a hidden button does not
				// advance x, so the buttons after it slide left into its place.
				if ((Buttons & button) > 0)
				{
					bu_ctrl.Visible = true;
					bu_ctrl.Left = x;
					x += bu_ctrl.Width + ButtonSpacing;
				}
				else
					bu_ctrl.Visible = false;
				return x;
			}

			/// <summary>
			/// Creates and lays out the buttons.
			/// </summary>
			private void InitializeComponent()
			{
				bu_ok = new Button();
				bu_cancel = new Button();
				bu_apply = new Button();
				SuspendLayout();
				bu_ok.Location = new Point(0, 0);
				bu_ok.Name = "bu_ok";
				bu_ok.Size = new Size(75, 23);
				bu_ok.TabIndex = 0;
				bu_ok.Text = "Ok";
				bu_ok.UseVisualStyleBackColor = true;
				bu_ok.Click += new EventHandler(bu_ok_Click);
				bu_cancel.Location = new Point(81, 0);
				bu_cancel.Name = "bu_cancel";
				bu_cancel.Size = new Size(75, 23);
				bu_cancel.TabIndex = 1;
				bu_cancel.Text = "Cancel";
				bu_cancel.UseVisualStyleBackColor = true;
				bu_cancel.Click += new EventHandler(bu_cancel_Click);
				bu_apply.Enabled = false;
				bu_apply.Location = new Point(162, 0);
				bu_apply.Name = "bu_apply";
				bu_apply.Size = new Size(75, 23);
				bu_apply.TabIndex = 2;
				bu_apply.Text = "Apply";
				bu_apply.UseVisualStyleBackColor = true;
				bu_apply.Click += new EventHandler(bu_apply_Click);
				AutoScaleDimensions = new SizeF(6F, 13F);
				AutoScaleMode = AutoScaleMode.Font;
				Controls.Add(bu_apply);
				Controls.Add(bu_cancel);
				Controls.Add(bu_ok);
				Name = "OkCancelApplyControl";
				Size = new Size(237, 23);
				ResumeLayout(false);
			}
			#endregion

			#region Event Handlers

			/// <summary>
			/// fires event on Ok button clicked.
			/// </summary>
			private void bu_ok_Click(object sender, EventArgs e)
			{
				// Each handler passes only the flag of its own button, so subscribers tell the
				// buttons apart by e.Button, not by the sender.
				OnButtonClicked(new OkCancelApplyButtonEventArgs(OkCancelApplyButtons.Ok));
			}

			/// <summary>
			/// fires event on Cancel button clicked.
			/// </summary>
			private void bu_cancel_Click(object sender, EventArgs e)
			{
				OnButtonClicked(new OkCancelApplyButtonEventArgs(OkCancelApplyButtons.Cancel));
			}

			/// <summary>
			/// fires event on Apply button clicked.
			/// </summary>
			private void bu_apply_Click(object sender, EventArgs e)
			{
				OnButtonClicked(new OkCancelApplyButtonEventArgs(OkCancelApplyButtons.Apply));
			}
			#endregion

			#region Events

			/// <summary>
			/// Occurs when one of the buttons in the control is clicked.
			/// </summary>
			public event OkCancelApplyButtonEventHandler ButtonClicked;

			/// <summary>
			/// Called when the ButtonClicked event occurs.
			/// </summary>
			/// <param name="e">OkCancelApplyButtonEventArgs containing data about the event.</param>
			protected virtual void OnButtonClicked(OkCancelApplyButtonEventArgs e)
			{
				// With no subscribers a click has no effect; the sender passed on is this control,
				// not the inner button.
				if (ButtonClicked != null)
					ButtonClicked(this, e);
			}

			#endregion
		}

		/// <summary>
		/// Event arguments for OkCancelApplyControl.Button click events.
		/// </summary>
		public class OkCancelApplyButtonEventArgs : EventArgs
		{
			/// <summary>
			/// Set only by the constructor, so the clicked button cannot be changed after the event
			/// is raised.
			/// </summary>
			private OkCancelApplyButtons _button;
			/// <summary>
			/// Gets the button that was clicked.
			/// </summary>
			public OkCancelApplyButtons Button
			{
				get { return _button; }
			}

			/// <summary>
			/// creates a new instance of OkCancelApplyButtonEventArgs.
			/// </summary>
			public OkCancelApplyButtonEventArgs(OkCancelApplyButtons button)
			{
				_button = button;
			}
		}
}
