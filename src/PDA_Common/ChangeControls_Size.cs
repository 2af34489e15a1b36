/*
 * Enlarges a form's layout at run time on the C5050 device type and leaves it unchanged on every
 * other type. The device type is read from the registry on first use and cached in a static field.
 * SetControl_Point_Size derives a height factor from the form it is given. It then doubles each
 * child's X position and width, scales Y and height by that factor, and enlarges fonts and list
 * columns. It recurses into panels and tab pages so nested controls get the same treatment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PDA_Common
{
	public class ChangeControls_Size
	{
		public enum PDADeviceType
		{
			C5000, C3000, C2000, C5050,Unknown
		}
		/// <summary>
		/// Stays 0 until a Form has been scaled. If a child container is passed in first, Y
		/// positions are multiplied by 0.17 and ordinary control heights become 0.
		/// </summary>
		private static double scale=0;
		/// <summary>
		/// Unknown marks the type as not yet read; PdaDeviceType fills it on first use.
		/// </summary>
		private static PDADeviceType pdaDeviceType = PDADeviceType.Unknown;
		
		public static void SetControl_Point_Size(Control controlName)
		{
            if (PdaDeviceType != PDADeviceType.C5050 || controlName==null)
            {
                return;
            }
            //窗口设置
            if (controlName is Form)
			{
				// scale is the ratio of usable height to a 294-pixel base layout, after taking 82
				// pixels off the work area. For example, (800 - 82) / 294 is about 2.44.
				scale=(Screen.PrimaryScreen.WorkingArea.Height-82)/(double)(294);
				controlName.Height=(int)(controlName.Height*scale);
				controlName.Width=Screen.PrimaryScreen.WorkingArea.Width;
			}
            //控件设置
			foreach(Control c in controlName.Controls)
			{
                Point p = c.Location;
				// scale is static and set only when a Form is passed in. Child containers scaled
				// through recursion reuse the last form's factor.
				c.Location = new Point(p.X*2,(int)(p.Y*(scale+0.17)));
                //对菜单进行设置
                if (controlName.Name == "FmMenu" && c is ListView)
                {
                    c.Size = new System.Drawing.Size(c.Size.Width * 2, 670);
                    c.Font = new Font("Arial", (int)(c.Font.Size * 1.4), c.Font.Style);
                    ((ListView)c).LargeImageList.ImageSize = new Size(60, 57);
                    // The menu's list view keeps this fixed size and skips the general size, font
                    // and column steps below.
                    continue;
                }
                //控件大小设置
                if (c is Panel)
                    //主菜单界面按钮size设置
                    c.Size = new Size(c.Size.Width * 2, (int)(c.Size.Height * (scale + 0.1)));
                else
                    c.Size = new Size(c.Size.Width * 2, (int)(c.Size.Height * scale));

                if (c is TextBox || c is Label || c is ListBox || c is RadioButton || c is ComboBox || c is Button || c is ListView || c is NumericUpDown || c is TabControl || c is CheckBox || c is StatusBar)
                {
                    //文字大小设置
                    c.Font = new Font("Arial", (int)(c.Font.Size * 2.1), c.Font.Style);

                    //列表列位置设置
                    if (c is ListView)
                    {
                        ListView lsv = (ListView)c;
                        for (int i = 0; i < lsv.Columns.Count; i++)
                        {
                            lsv.Columns[i].Width = lsv.Columns[i].Width * 2;
                        }
                    }
                    if (c is TabControl)
                    {
                        TabControl tb = (TabControl)c;
                        foreach (Control tp in tb.TabPages)
                        {
                            // A tab page is not a Form, so its children reuse the scale already
                            // set.
                            SetControl_Point_Size(tp);
                        }
                    }
                }
                else        //当前控件为Panel，则依翻转控制设置，直到层层控件被设置
                {
                    if (c is Panel)
                    {
                        // Only panels are entered here; children of other container types are not
                        // reached by this method.
                        SetControl_Point_Size(c);
                    }
                }
			}
		}



		/// <summary>
		/// PDA的类型：C2000,C3000,C5000
		/// </summary>
		public static PDADeviceType PdaDeviceType
		{
			get
			{
				if(pdaDeviceType == PDADeviceType.Unknown)
				{
					// GetPDADeviceType never stores Unknown, so the registry is read at most once.
					GetPDADeviceType();
				}
				return pdaDeviceType;
			}
		}

		/// <summary>
		/// 得到PDA的类型：C2000,C3000,C5000
		/// </summary>
		/// <returns></returns>
		private static PDADeviceType GetPDADeviceType()
		{
			try
			{
				// Matching ignores case: C3, C2 and C55 select their types, and anything else,
				// including the C5 default for a missing value, gives C5000. If the key is absent,
				// GetValue returns null, ToUpper throws, and the catch also picks C5000.
				string productType = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\ControlPanel\\SystemVersion","ProductType","C5");
				if(productType.ToUpper()=="C3")
					pdaDeviceType = PDADeviceType.C3000;
				else if(productType.ToUpper()=="C2")
					pdaDeviceType = PDADeviceType.C2000;
                else if (productType.ToUpper() == "C55")
                    pdaDeviceType = PDADeviceType.C5050;
				else
					pdaDeviceType = PDADeviceType.C5000;
			}
			catch
			{
				pdaDeviceType = PDADeviceType.C5000;		//设一个默认值
			}
			return pdaDeviceType;
		}
	}
}
