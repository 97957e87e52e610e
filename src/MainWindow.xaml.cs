/*
 * Installs a desktop application for the current user from a ZIP archive embedded in this
 * assembly, driven by a WPF window. Clicking install disables the buttons and reads three
 * checkboxes on the UI thread. A worker thread then optionally removes old data folders, creates
 * the install folder, extracts the archive, writes a customer-display HTML page beside the
 * extracted files, and creates shortcuts through a generated PowerShell script. Every step reads
 * the shared InstallationPath field, and the worker reports progress only through UpdateStatus,
 * which marshals to the UI thread. An exception from folder creation or extraction reaches the
 * click handler's catch and re-enables the buttons, while failures in folder deletion, HTML
 * writing and shortcut creation are caught inside those methods and the install still reports
 * success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace RotaInstaller
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Used only as the last folder name of InstallationPath; the shortcut names and messages
        /// below use their own literals, so changing this does not rename them.
        /// </summary>
        private const string AppName = "Rota POS";
        /// <summary>
        /// CompanyName and InternalName together form the CompanyName\InternalName subfolder that
        /// PerformCleanup deletes under both roaming and local application data.
        /// </summary>
        private const string CompanyName = "com.example";
        private const string InternalName = "rota_pos";
        private string InstallationPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", AppName);

        // Web tabanlı Müşteri Ekranı HTML içeriği
        private const string CustomerDisplayHtml = @"<!DOCTYPE html>
<html lang=""tr"">
<head>
  <meta charset=""UTF-8"">
  <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
  <title>Müşteri Ekranı</title>
  <style>
    @import url('https://fonts.googleapis.com/css2?family=Outfit:wght@300;400;600;700&display=swap');
    
    * {
      box-sizing: border-box;
      margin: 0;
      padding: 0;
      font-family: 'Outfit', sans-serif;
    }

    body {
      background: linear-gradient(135deg, #f8fafc 0%, #cbd5e1 100%);
      color: #0f172a;
      height: 100vh;
      overflow: hidden;
      display: flex;
      flex-direction: column;
    }

    /* Header */
    header {
      background: rgba(255, 255, 255, 0.8);
      backdrop-filter: blur(10px);
      padding: 18px 30px;
      display: flex;
      justify-content: space-between;
      align-items: center;
      border-bottom: 1px solid rgba(0, 0, 0, 0.08);
      box-shadow: 0 1px 3px rgba(0, 0, 0, 0.02);
    }

    .logo-container {
      display: flex;
      align-items: center;
      gap: 12px;
    }

    .logo-circle {
      width: 40px;
      height: 40px;
      background: linear-gradient(135deg, #3b82f6 0%, #2563eb 100%);
      border-radius: 50%;
      display: flex;
      align-items: center;
      justify-content: center;
      font-weight: 700;
      color: white;
      font-size: 20px;
      box-shadow: 0 0 15px rgba(59, 130, 246, 0.2);
    }

    .logo-text {
      font-size: 22px;
      font-weight: 700;
      letter-spacing: 0.5px;
      background: linear-gradient(135deg, #0f172a 0%, #1e293b 100%);
      -webkit-background-clip: text;
      -webkit-text-fill-color: transparent;
    }

    .logo-img {
      height: 48px;
      object-fit: contain;
    }

    .idle-logo-img {
      max-width: 260px;
      max-height: 120px;
      object-fit: contain;
      margin-bottom: 20px;
    }

    .customer-info {
      font-size: 16px;
      color: #475569;
      font-weight: 500;
      background: rgba(0, 0, 0, 0.04);
      padding: 6px 16px;
      border-radius: 20px;
      border: 1px solid rgba(0, 0, 0, 0.05);
    }

    /* Main Layout */
    .main-container {
      display: flex;
      flex: 1;
      overflow: hidden;
    }

    /* Left - Cart Details */
    .cart-section {
      flex: 3;
      display: flex;
      flex-direction: column;
      padding: 30px;
      overflow: hidden;
      border-right: 1px solid rgba(0, 0, 0, 0.08);
    }

    .cart-title {
      font-size: 18px;
      font-weight: 600;
      color: #475569;
      margin-bottom: 20px;
      text-transform: uppercase;
      letter-spacing: 1px;
    }

    .cart-items-container {
      flex: 1;
      overflow-y: auto;
      padding-right: 10px;
    }

    .cart-items-container::-webkit-scrollbar {
      width: 6px;
    }

    .cart-items-container::-webkit-scrollbar-track {
      background: rgba(0, 0, 0, 0.02);
    }

    .cart-items-container::-webkit-scrollbar-thumb {
      background: rgba(0, 0, 0, 0.1);
      border-radius: 3px;
    }

    .cart-item {
      display: flex;
      align-items: center;
      justify-content: space-between;
      padding: 16px;
      background: white;
      border-radius: 12px;
      margin-bottom: 12px;
      border: 1px solid rgba(0, 0, 0, 0.05);
      box-shadow: 0 4px 6px -1px rgba(0, 0, 0, 0.03);
      animation: slideIn 0.3s ease-out;
    }

    @keyframes slideIn {
      from { opacity: 0; transform: translateY(10px); }
      to { opacity: 1; transform: translateY(0); }
    }

    .item-details {
      display: flex;
      flex-direction: column;
      gap: 4px;
      flex: 2;
    }

    .item-name {
      font-size: 18px;
      font-weight: 600;
      color: #0f172a;
    }

    .item-meta {
      font-size: 14px;
      color: #64748b;
    }

    .item-pricing {
      display: flex;
      align-items: center;
      gap: 30px;
      flex: 1;
      justify-content: flex-end;
    }

    .item-qty {
      font-size: 18px;
      font-weight: 600;
      color: #2563eb;
      background: rgba(37, 99, 235, 0.08);
      padding: 4px 12px;
      border-radius: 8px;
    }

    .item-total {
      font-size: 20px;
      font-weight: 700;
      color: #0f172a;
      min-width: 100px;
      text-align: right;
    }

    /* Right - Summary Display */
    .summary-section {
      flex: 2;
      background: rgba(241, 245, 249, 0.5);
      display: flex;
      flex-direction: column;
      justify-content: space-between;
      padding: 40px;
    }

    .summary-card {
      background: white;
      border: 1px solid rgba(0, 0, 0, 0.06);
      border-radius: 24px;
      padding: 30px;
      box-shadow: 0 10px 25px -5px rgba(0, 0, 0, 0.05);
    }

    .summary-row {
      display: flex;
      justify-content: space-between;
      font-size: 18px;
      color: #475569;
      margin-bottom: 16px;
    }

    .summary-row.total-row {
      margin-top: 20px;
      padding-top: 20px;
      border-top: 1px solid rgba(0, 0, 0, 0.08);
      font-size: 28px;
      font-weight: 700;
      color: #0f172a;
      margin-bottom: 0;
    }

    .total-value {
      color: #2563eb;
      text-shadow: 0 0 10px rgba(37, 99, 235, 0.1);
    }

    /* Welcome / Ad Section */
    .welcome-container {
      display: flex;
      flex-direction: column;
      align-items: center;
      justify-content: center;
      text-align: center;
      gap: 15px;
      padding: 20px;
    }

    .welcome-title {
      font-size: 22px;
      font-weight: 600;
      color: #0f172a;
    }

    .welcome-subtitle {
      font-size: 16px;
      color: #64748b;
    }

    /* Idle / Empty Cart State */
    .idle-container {
      display: flex;
      flex-direction: column;
      align-items: center;
      justify-content: center;
      text-align: center;
      gap: 20px;
      flex: 1;
      padding: 50px;
    }

    .idle-logo {
      width: 100px;
      height: 100px;
      background: linear-gradient(135deg, #3b82f6 0%, #2563eb 100%);
      border-radius: 50%;
      display: flex;
      align-items: center;
      justify-content: center;
      font-weight: 700;
      color: white;
      font-size: 45px;
      box-shadow: 0 0 30px rgba(59, 130, 246, 0.2);
      margin-bottom: 10px;
    }

    .idle-title {
      font-size: 32px;
      font-weight: 700;
      color: #0f172a;
    }

    .idle-subtitle {
      font-size: 18px;
      color: #64748b;
      max-width: 400px;
      line-height: 1.5;
    }

    /* Success / Overlay States */
    .overlay {
      position: absolute;
      top: 0;
      left: 0;
      width: 100%;
      height: 100%;
      background: #f8fafc;
      display: flex;
      flex-direction: column;
      align-items: center;
      justify-content: center;
      z-index: 100;
      opacity: 0;
      pointer-events: none;
      transition: opacity 0.5s ease;
    }

    .overlay.active {
      opacity: 1;
      pointer-events: auto;
    }

    .success-icon {
      width: 120px;
      height: 120px;
      background: linear-gradient(135deg, #10b981 0%, #059669 100%);
      border-radius: 50%;
      display: flex;
      align-items: center;
      justify-content: center;
      box-shadow: 0 0 30px rgba(16, 185, 129, 0.2);
      margin-bottom: 30px;
      animation: popSuccess 0.5s cubic-bezier(0.175, 0.885, 0.32, 1.275);
    }

    @keyframes popSuccess {
      from { transform: scale(0.5); opacity: 0; }
      to { transform: scale(1); opacity: 1; }
    }

    .success-icon svg {
      width: 60px;
      height: 60px;
      fill: white;
    }

    .success-title {
      font-size: 36px;
      font-weight: 700;
      color: #0f172a;
      margin-bottom: 12px;
    }

    .success-subtitle {
      font-size: 20px;
      color: #475569;
      margin-bottom: 30px;
    }

    .success-amount-card {
      background: white;
      border: 1px solid rgba(0, 0, 0, 0.06);
      padding: 15px 40px;
      border-radius: 16px;
      font-size: 28px;
      font-weight: 700;
      color: #10b981;
      box-shadow: 0 4px 6px -1px rgba(0, 0, 0, 0.05);
    }

    /* Progress Overlay */
    .progress-title {
      font-size: 28px;
      font-weight: 600;
      color: #0f172a;
      margin-top: 20px;
    }

    .spinner {
      border: 6px solid rgba(0, 0, 0, 0.05);
      width: 70px;
      height: 70px;
      border-radius: 50%;
      border-left-color: #2563eb;
      animation: spin 1s linear infinite;
    }

    @keyframes spin {
      0% { transform: rotate(0deg); }
      100% { transform: rotate(360deg); }
    }
  </style>
</head>
<body>

  <!-- Header -->
  <header>
    <div class=""logo-container"">
      <img class=""logo-img"" src=""data/flutter_assets/assets/images/rotaLogoark.png"" onerror=""this.style.display='none'; document.getElementById('logo-fallback').style.display='flex';"" alt=""Rota POS"">
      <div id=""logo-fallback"" style=""display: none; align-items: center; gap: 12px;"">
        <div class=""logo-circle"">R</div>
        <div class=""logo-text"">ROTA POS</div>
      </div>
    </div>
    <div id=""customer-info"" class=""customer-info"" style=""display: none;"">Müşteri: <span id=""customer-name""></span></div>
  </header>

  <!-- Main View -->
  <div id=""main-view"" class=""main-container"" style=""display: none;"">
    <!-- Left: Cart Items -->
    <div class=""cart-section"">
      <div class=""cart-title"">Alışveriş Sepeti</div>
      <div id=""cart-items"" class=""cart-items-container"">
        <!-- Rendered dynamically -->
      </div>
    </div>

    <!-- Right: Summary Card -->
    <div class=""summary-section"">
      <div class=""summary-card"">
        <div class=""summary-row"">
          <span>Ara Toplam</span>
          <span id=""subtotal"">0.00 ₺</span>
        </div>
        <div class=""summary-row"">
          <span>İndirim</span>
          <span id=""discount"" style=""color: #ef4444;"">0.00 ₺</span>
        </div>
        <div class=""summary-row"">
          <span>KDV Toplam</span>
          <span id=""tax"">0.00 ₺</span>
        </div>
        <div class=""summary-row total-row"">
          <span>Genel Toplam</span>
          <span id=""total"" class=""total-value"">0.00 ₺</span>
        </div>
      </div>

      <!-- Welcome Banner -->
      <div class=""welcome-container"">
        <div class=""welcome-title"">Bizi Tercih Ettiğiniz İçin Teşekkür Ederiz</div>
        <div class=""welcome-subtitle"">İyi Alışverişler Dileriz</div>
      </div>
    </div>
  </div>

  <!-- Idle Screen (When no products) -->
  <div id=""idle-view"" class=""idle-container"" style=""display: flex;"">
    <img class=""idle-logo-img"" src=""data/flutter_assets/assets/images/rotaLogoark.png"" onerror=""this.style.display='none'; document.getElementById('idle-logo-fallback').style.display='flex';"" alt=""Logo"">
    <div id=""idle-logo-fallback"" class=""idle-logo"" style=""display: none;"">R</div>
    <div class=""idle-title"">Hoş Geldiniz</div>
    <div class=""idle-subtitle"">Sepete ürün eklediğinizde alışveriş ayrıntılarınız burada görüntülenecektir.</div>
  </div>

  <!-- Success Overlay -->
  <div id=""success-overlay"" class=""overlay"">
    <div class=""success-icon"">
      <svg viewBox=""0 0 24 24"">
        <path d=""M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z""/>
      </svg>
    </div>
    <div id=""success-message"" class=""success-title"">Ödeme Başarılı</div>
    <div class=""success-subtitle"">Fişiniz yazdırılıyor. Bizi tercih ettiğiniz için teşekkürler!</div>
    <div id=""success-amount"" class=""success-amount-card"">0.00 ₺</div>
  </div>

  <!-- Progress Overlay -->
  <div id=""progress-overlay"" class=""overlay"">
    <div class=""spinner""></div>
    <div id=""progress-message"" class=""progress-title"">İşlem Yapılıyor...</div>
  </div>

  <script>
    // WebSocket Setup
    let socket;
    let successTimer;
    const host = window.location.host || 'localhost:15900';
    const gatewayUrl = 'ws://' + host;

    function connect() {
      console.log('Connecting to WebSocket: ' + gatewayUrl);
      socket = new WebSocket(gatewayUrl);

      socket.onopen = () => {
        console.log('WebSocket connected');
      };

      socket.onmessage = (event) => {
        try {
          const data = JSON.parse(event.data);
          handleMessage(data);
        } catch (e) {
          console.error('Failed to parse socket data:', e);
        }
      };

      socket.onclose = () => {
        console.log('WebSocket connection closed. Retrying in 2 seconds...');
        setTimeout(connect, 2000);
      };

      socket.onerror = (err) => {
        console.error('WebSocket error:', err);
        socket.close();
      };
    }

    function escapeHtml(value) {
      return String(value)
        .replace(/&/g, '&amp;')
        .replace(/</g, '&lt;')
        .replace(/>/g, '&gt;')
        .replace(/""/g, '&quot;')
        .replace(/'/g, '&#39;');
    }

    function handleMessage(data) {
      if (data.type === 'cart_update') {
        hideAllOverlays();
        const products = data.products || [];
        
        if (products.length === 0) {
          document.getElementById('main-view').style.display = 'none';
          document.getElementById('idle-view').style.display = 'flex';
          document.getElementById('customer-info').style.display = 'none';
        } else {
          document.getElementById('main-view').style.display = 'flex';
          document.getElementById('idle-view').style.display = 'none';
          
          // Customer Name
          if (data.customerName && data.customerName.trim().length > 0) {
            document.getElementById('customer-name').innerText = data.customerName;
            document.getElementById('customer-info').style.display = 'block';
          } else {
            document.getElementById('customer-info').style.display = 'none';
          }

          // Cart Items
          const itemsContainer = document.getElementById('cart-items');
          itemsContainer.innerHTML = '';
          
          products.forEach(p => {
            const isKg = p.unit === 'kg' || p.unit === 'kgm' || p.weight !== null;
            const quantityText = isKg 
              ? (p.weight || p.quantity || 1).toFixed(3) + ' kg'
              : (p.quantity || 1) + ' Adet';
              
            const itemHtml = `
              <div class=""cart-item"">
                <div class=""item-details"">
                  <div class=""item-name"">${escapeHtml(p.name || p.title || '')}</div>
                  <div class=""item-meta"">Birim Fiyat: ${p.price.toFixed(2)} ${escapeHtml(data.currency)}</div>
                </div>
                <div class=""item-pricing"">
                  <div class=""item-qty"">${escapeHtml(quantityText)}</div>
                  <div class=""item-total"">${((p.price * (p.weight || p.quantity || 1)).toFixed(2))} ${escapeHtml(data.currency)}</div>
                </div>
              </div>
            `;
            itemsContainer.innerHTML += itemHtml;
          });

          // Summary Details
          document.getElementById('subtotal').innerText = (data.subtotal || 0).toFixed(2) + ' ' + data.currency;
          document.getElementById('discount').innerText = '-' + (data.discount || 0).toFixed(2) + ' ' + data.currency;
          document.getElementById('tax').innerText = (data.tax || 0).toFixed(2) + ' ' + data.currency;
          document.getElementById('total').innerText = (data.total || 0).toFixed(2) + ' ' + data.currency;
        }
      } else if (data.type === 'payment_progress') {
        const overlay = document.getElementById('progress-overlay');
        document.getElementById('progress-message').innerText = data.message || 'İşlem Yapılıyor...';
        overlay.classList.add('active');
      } else if (data.type === 'payment_success') {
        hideAllOverlays();
        const overlay = document.getElementById('success-overlay');
        document.getElementById('success-message').innerText = data.message || 'Ödeme Başarılı';
        document.getElementById('success-amount').innerText = (data.total || 0).toFixed(2) + ' ' + data.currency;
        overlay.classList.add('active');
        
        // Return to idle state after 5 seconds, unless a newer message clears the timer first
        successTimer = setTimeout(() => {
          overlay.classList.remove('active');
          document.getElementById('main-view').style.display = 'none';
          document.getElementById('idle-view').style.display = 'flex';
          document.getElementById('customer-info').style.display = 'none';
        }, 5000);
      }
    }

    function hideAllOverlays() {
      clearTimeout(successTimer);
      document.getElementById('progress-overlay').classList.remove('active');
      document.getElementById('success-overlay').classList.remove('active');
    }

    // Start Connection
    connect();
  </script>
</body>
</html>";

        public MainWindow()
        {
            InitializeComponent();
            // Shows the target folder before anything is installed; nothing in this window writes
            // InstallationPath afterwards, so the displayed path is the one used.
            PathText.Text = "Kurulum Yolu: " + InstallationPath;
        }

        /// <summary>
        /// Runs the whole installation as an async void event handler. Control reads happen here,
        /// file work happens inside Task.Run, and the result is reported back on the UI thread.
        /// Success shuts the application down, while failure leaves the window open for another
        /// attempt.
        /// </summary>
        private async void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled for the whole run, so a second click cannot start an
            // overlapping install and Cancel cannot exit mid-extraction. Only the failure path
            // turns them back on, because success ends the application.
            InstallButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
            InstallationProgressBar.Visibility = Visibility.Visible;
            // Indeterminate mode is used because no per-file progress is reported; the bar is only
            // switched to a fixed value once the worker has finished.
            InstallationProgressBar.IsIndeterminate = true;

            // Checkbox values are read here, on the UI thread, because the worker lambda below
            // must not touch WPF controls. IsChecked is bool?: a clean install needs an explicit
            // true, whereas PaxInstallCheckBox and CustomerDisplayCheckBox treat an indeterminate
            // (null) state as checked.
            bool doCleanInstall = CleanInstallCheckBox.IsChecked == true;
            bool installPax = PaxInstallCheckBox.IsChecked ?? true;
            bool createCustomerDisplayShortcut = CustomerDisplayCheckBox.IsChecked ?? true;

            try
            {
                // Everything inside runs on a thread-pool thread, and any exception it throws is
                // rethrown by the await into the catch below. After the await, execution resumes
                // on the UI thread, which is why the progress bar can be set directly afterwards.
                await Task.Run(() =>
                {
                    // 1. Geçici ve Eski Veri Temizliği
                    if (doCleanInstall)
                    {
                        UpdateStatus("Eski veriler temizleniyor...");
                        // Removes data and log folders only, not InstallationPath itself. Files
                        // from an earlier install therefore remain and are overwritten entry by
                        // entry during extraction.
                        PerformCleanup();
                    }

                    // 2. Klasör Oluşturma
                    UpdateStatus("Kurulum dizini hazırlanıyor...");
                    if (!Directory.Exists(InstallationPath))
                    {
                        // CreateDirectory also creates any missing parent, such as the Programs
                        // folder under local application data.
                        Directory.CreateDirectory(InstallationPath);
                    }

                    // 3. Gömülü ZIP'ten Uygulamayı Çıkarma
                    UpdateStatus("Dosyalar çıkartılıyor...");
                    // The count covers only files actually written, not directory entries and not
                    // files skipped because installPax is false.
                    int extractedCount = ExtractAppFiles(installPax);
                    
                    // Zero means no file was written. That happens with an archive holding only
                    // folder entries, or one whose only files are the four skipped when installPax
                    // is false. Throwing here skips the HTML and shortcut steps and shows the
                    // message through the catch.
                    if (extractedCount == 0)
                    {
                        throw new Exception("Arşivden hiçbir dosya çıkartılamadı. app.zip boş olabilir.");
                    }

                    // 3.5 Customer Display HTML File generation
                    UpdateStatus("Müşteri ekranı dosyası hazırlanıyor...");
                    // Runs after extraction so the page lands beside the extracted data folder,
                    // which its relative logo path points into.
                    CreateCustomerDisplayHtmlFile();

                    // 4. Kısayol / Shortcut Oluşturma
                    UpdateStatus("Kısayollar oluşturuluyor...");
                    // Comes last because it checks for the extracted executable and points the
                    // display shortcut at the HTML file written just before.
                    CreateShortcuts(createCustomerDisplayShortcut);
                });

                UpdateStatus("Kurulum Tamamlandı!");
                InstallationProgressBar.IsIndeterminate = false;
                // Indeterminate is turned off first; otherwise the bar would keep animating and
                // ignore Value.
                InstallationProgressBar.Value = 100;
                
                MessageBox.Show($"Rota POS başarıyla kuruldu.\n\nKonum: {InstallationPath}", 
                    "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                // Runs only after the user dismisses the message box, because MessageBox.Show
                // blocks until then.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Already on the UI thread here; Dispatcher.Invoke called from the owning thread
                // runs the delegate immediately.
                UpdateStatus("Hata oluştu!");
                MessageBox.Show($"Kurulum başarısız: {ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                // Restores the controls so the user can change options and retry; the progress bar
                // is collapsed rather than reset, and its indeterminate flag is set again on the
                // next click.
                Dispatcher.Invoke(() =>
                {
                    InstallButton.IsEnabled = true;
                    CancelButton.IsEnabled = true;
                    InstallationProgressBar.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Callable from any thread. Dispatcher.Invoke runs the update on the window's UI thread
        /// and blocks the caller until it is done, so status texts appear in the order the worker
        /// steps begin.
        /// </summary>
        private void UpdateStatus(string text)
        {
            Dispatcher.Invoke(() => { StatusText.Text = text; });
        }

        /// <summary>
        /// Deletes three per-user folders in a fixed order. Because DeleteDirectory swallows its
        /// own errors, a failure in one folder does not stop the others or abort the install.
        /// </summary>
        private void PerformCleanup()
        {
            // 1. %APPDATA%\com.example\rota_pos kontrolü
            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                CompanyName, InternalName);
            DeleteDirectory(appDataPath);

            // 2. %LOCALAPPDATA%\com.example\rota_pos kontrolü
            string localAppDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                CompanyName, InternalName);
            DeleteDirectory(localAppDataPath);

            // 3. Belgeler\logs kontrolü
            string logsPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "logs");
            // SpecialFolder.Personal is the user's Documents folder, so a folder named logs there
            // is removed recursively along with all its contents.
            DeleteDirectory(logsPath);
        }

        /// <summary>
        /// A missing folder is a no-op. Any exception is ignored, so a folder can end up only
        /// partly deleted when some of its files are in use.
        /// </summary>
        private void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // The true argument deletes subfolders and files as well; without it, a
                    // non-empty folder would throw and be silently kept.
                    Directory.Delete(path, true);
                }
            }
            catch
            {
                // Log yazma sırasında dosyalar açık olabilir, atlayıp devam et
            }
        }

        /// <summary>
        /// Streams the embedded archive straight from the assembly without writing it to disk
        /// first. Each entry is mapped to an absolute path under InstallationPath: folder entries
        /// become directories, and file entries are written with overwrite. It returns how many
        /// files were written.
        /// </summary>
        private int ExtractAppFiles(bool installPax)
        {
            int fileCount = 0;
            // GetManifestResourceStream looks the resource up by its exact, case-sensitive
            // manifest name, so moving or renaming the embedded zip requires changing this string.
            var assembly = Assembly.GetExecutingAssembly();
            using Stream? stream = assembly.GetManifestResourceStream("RotaInstaller.Resources.app.zip");
            
            if (stream == null)
            {
                // A null stream means no resource with that name is embedded; the exception
                // surfaces as the install error message.
                throw new Exception("Gömülü 'app.zip' kaynağı bulunamadı.");
            }

            using (ZipArchive archive = new ZipArchive(stream))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Entry names use forward slashes, e.g. data/flutter_assets/x.png. Combining
                    // with InstallationPath and calling GetFullPath yields an absolute path with
                    // normalised separators, ending in \data\flutter_assets\x.png.
                    string destPath = Path.GetFullPath(Path.Combine(InstallationPath, entry.FullName));

                    // Klasör mü?
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        // Folder entries are created even when empty, so empty directories in the
                        // archive also exist after install.
                        Directory.CreateDirectory(destPath);
                        continue;
                    }

                    // PAX dosyalarını kontrol et
                    if (!installPax)
                    {
                        // Name is only the last path segment, lowercased, so the four names below
                        // match in any letter case and in any folder of the archive.
                        string fileName = entry.Name.ToLower();
                        if (fileName == "pax_middleware.exe" || 
                            fileName == "gmpsmartdll.dll" || 
                            fileName == "gmpsmartdll.lib" || 
                            fileName == "gmp.xml")
                        {
                            // PAX isteği kaldırılmışsa bu dosyayı çıkartma
                            continue;
                        }
                    }

                    // Dosyayı çıkart
                    Directory.CreateDirectory(Path.GetDirectoryName(destPath)!);
                    // The parent folder is created just before this call because an archive need
                    // not contain separate folder entries. The overwrite flag lets a reinstall
                    // replace existing files, but a file held open by another process makes this
                    // throw and aborts the install.
                    entry.ExtractToFile(destPath, true);
                    // Incremented only after a successful write, so the zero check in the click
                    // handler means that no file was written at all.
                    fileCount++;
                }
            }

            return fileCount;
        }

        /// <summary>
        /// Builds one PowerShell script that creates two or three .lnk files through the
        /// WScript.Shell COM object, writes it into InstallationPath, runs it hidden, waits for it
        /// and deletes it. Any exception is written to the console and swallowed, so shortcut
        /// problems never fail the install.
        /// </summary>
        private void CreateShortcuts(bool createCustomerDisplayShortcut)
        {
            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Both the desktop and the per-user Start menu Programs folder get a shortcut with
                // the same file name.
                string posShortcutPath = Path.Combine(desktopPath, "Rota POS.lnk");
                string startMenuPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                    "Rota POS.lnk");
                
                string executablePath = Path.Combine(InstallationPath, "rota_pos.exe");

                // If the archive did not contain the main executable, no shortcut is made at all,
                // not even the customer display one, and the install still reports success.
                if (!File.Exists(executablePath)) return;

                // Every value is escaped once before being placed between single quotes in the
                // script; values that are escaped here must not be escaped again.
                string workingDirectory = QuoteForPowerShell(InstallationPath);
                string target = QuoteForPowerShell(executablePath);

                // PowerShell script to create shortcuts
                System.Text.StringBuilder posScript = new System.Text.StringBuilder();
                // Each shortcut follows the same pattern: CreateShortcut returns an object for the
                // path, the properties are set, and Save writes the file. The variable $s is
                // reused for each one.
                posScript.AppendLine($"$s = (New-Object -COM WScript.Shell).CreateShortcut('{QuoteForPowerShell(posShortcutPath)}');");
                posScript.AppendLine($"$s.TargetPath = '{target}';");
                posScript.AppendLine($"$s.WorkingDirectory = '{workingDirectory}';");
                posScript.AppendLine("$s.Save();");
                posScript.AppendLine($"$s = (New-Object -COM WScript.Shell).CreateShortcut('{QuoteForPowerShell(startMenuPath)}');");
                posScript.AppendLine($"$s.TargetPath = '{target}';");
                posScript.AppendLine($"$s.WorkingDirectory = '{workingDirectory}';");
                posScript.AppendLine("$s.Save();");

                // Müşteri ekranı kısayolunu ekle
                if (createCustomerDisplayShortcut)
                {
                    // The customer display shortcut is placed on the desktop only, not in the
                    // Start menu.
                    string customerDisplayShortcutPath = Path.Combine(desktopPath, "Müşteri Ekranı.lnk");
                    string htmlPath = Path.Combine(InstallationPath, "customer_display.html");
                    string displayPath = htmlPath.Replace("\\", "/");
                    string explicitBrowser = FindBrowserPath();

                    string targetExe = explicitBrowser;
                    // --app opens the page in a window without browser chrome, and
                    // --start-fullscreen fills the screen. The URL stays in double quotes, so
                    // folder names with spaces remain a single argument.
                    string targetArgs = $"--app=\"file:///{displayPath}\" --start-fullscreen";

                    // "cmd.exe" is the sentinel FindBrowserPath returns when none of its known
                    // browser paths exists.
                    if (explicitBrowser == "cmd.exe")
                    {
                        targetExe = "cmd.exe";
                        // With /c start, the shell resolves the browser by its registered name
                        // instead of a fixed path; cmd exits once start has launched it.
                        targetArgs = $"/c start msedge --app=\"file:///{displayPath}\" --start-fullscreen";
                    }

                    posScript.AppendLine($"$s = (New-Object -COM WScript.Shell).CreateShortcut('{QuoteForPowerShell(customerDisplayShortcutPath)}');");
                    posScript.AppendLine($"$s.TargetPath = '{QuoteForPowerShell(targetExe)}';");
                    // The arguments contain double quotes, which pass unchanged inside a
                    // single-quoted PowerShell string; only single quotes need doubling.
                    posScript.AppendLine($"$s.Arguments = '{QuoteForPowerShell(targetArgs)}';");
                    posScript.AppendLine($"$s.WorkingDirectory = '{workingDirectory}';");
                    posScript.AppendLine("$s.Save();");
                }

                // The script is written into the install folder and removed after it runs.
                string psPath = Path.Combine(InstallationPath, "create_shortcuts.ps1");
                // Encoding.UTF8 writes a byte-order mark, which lets Windows PowerShell read
                // non-ASCII shortcut names such as the customer display one as UTF-8 rather than
                // as the ANSI code page.
                File.WriteAllText(psPath, posScript.ToString(), System.Text.Encoding.UTF8);

                // PowerShell çalıştır
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-ExecutionPolicy Bypass -File \"{psPath}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                // -ExecutionPolicy Bypass lets the script file run regardless of the machine's
                // script policy. UseShellExecute false together with CreateNoWindow true keeps a
                // console window from appearing.
                using (Process? p = Process.Start(psi))
                {
                    // Waiting ensures the shortcuts exist before success is reported and before
                    // the script file is deleted. The null-conditional operator skips the wait
                    // when Process.Start returns null.
                    p?.WaitForExit();
                }

                if (File.Exists(psPath)) File.Delete(psPath);
            }
            catch (Exception ex)
            {
                // Swallowed, so missing shortcuts leave no visible trace in the window beyond this
                // console line.
                Console.WriteLine("Shortcut error: " + ex.Message);
            }
        }

        /// <summary>
        /// Inside a single-quoted PowerShell string, a quote is escaped by doubling it, and
        /// PowerShell also treats the typographic single quotes as quotes. The replacement $0$0
        /// doubles each match, e.g. C:\a'b becomes C:\a''b.
        /// </summary>
        private static string QuoteForPowerShell(string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value, "['\u2018\u2019\u201A\u201B]", "$0$0");
        }

        /// <summary>
        /// Returns the first existing path in this fixed order, trying the system-wide installs
        /// before the per-user ones. If none exists, it returns the "cmd.exe" sentinel that
        /// CreateShortcuts checks for by exact string comparison.
        /// </summary>
        private string FindBrowserPath()
        {
            string[] paths = new[]
            {
                @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe",
                @"C:\Program Files\Microsoft\Edge\Application\msedge.exe",
                @"C:\Program Files\Google\Chrome\Application\chrome.exe",
                @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Edge\Application\msedge.exe")
            };

            foreach (string p in paths)
            {
                if (File.Exists(p)) return p;
            }

            // Default fallback to start msedge via system
            return "cmd.exe";
        }

        private void CreateCustomerDisplayHtmlFile()
        {
            try
            {
                string htmlPath = Path.Combine(InstallationPath, "customer_display.html");
                // Written as UTF-8 with a byte-order mark, which matches the page's declared
                // charset for its Turkish text.
                File.WriteAllText(htmlPath, CustomerDisplayHtml, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Swallowed: the shortcut step still runs and can create a display shortcut
                // pointing to a file that was never written.
                Console.WriteLine("Error writing customer display HTML: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancel is only enabled while no install is running, so this exits without leaving a
        /// partly finished extraction behind.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
