/*
 * Runs the password-change dialog. The button handler first compares the old-password box with the
 * password held in AppClient.Credentials. It then checks both new entries against the length
 * pattern and checks that they match. Only after these checks does it call the remote
 * ChangePassword service. It then updates the in-memory credentials and replaces the cached
 * "password" entry, so later reads get the new value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfClient.ClientCore.Caching;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for ChangePsd.xaml
    /// </summary>
    public partial class ChangePsd : Window
    {
        public ChangePsd()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Anchored to the whole string, this accepts 6 to 20 non-whitespace characters:
            // "abc12" (5 chars) fails, and so does "abc 1234" because of the space.
            Regex pattern = new Regex("^[\\S]{6,20}$", RegexOptions.IgnoreCase);

            if (AppClient.Credentials.Password != this.old1.Password)
            {
                MessageBox.Show("旧密码不对!");
                return;
            }
            else if (!pattern.IsMatch(this.new1.Password) || !pattern.IsMatch(this.new2.Password))
            {
                MessageBox.Show("新密码格式不对!");
                return;
            }
            else if (this.new1.Password != this.new2.Password)
            {
                MessageBox.Show("二次密码不一致");
                return;
            }
            

            BusinessServiceFactory bsf = new BusinessServiceFactory();
            ICooCacheManager icCm = new IsolatedCacheManager();
            // The service call runs before any local update, so if it throws, the in-memory
            // credentials and the cache keep the old password.
            bsf.Instance.ChangePassword(new1.Password);
            //更新内存
            AppClient.Credentials.Password = this.new1.Password;
      
            // Any existing cache entry is removed before SetP writes the new value.
            if (icCm.IsSet("password"))
            {
                icCm.Remove("password");
            }
         
            icCm.SetP("password", this.new1.Password);
            MessageBox.Show("修改成功");
        }
       
    }
}
