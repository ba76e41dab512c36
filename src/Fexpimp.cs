/*
 * A Windows Forms window that copies product tables from an OLE DB database into a new Excel
 * workbook, and also opens a separate import window. On export, the click handler checks that the
 * database opens, checks that the data folder exists, and creates an export folder with the data
 * folder's access rules. It then copies a template workbook there under a name stamped with the
 * time. Three static insert methods then fill the copy in a fixed order: families, subfamilies,
 * products. Each insert method opens its own database connection, opens a fresh Jet connection to
 * the workbook for every row, and reports problems in message boxes instead of throwing.
 */
#region

using System;
using System.Data.OleDb;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Interop;

#endregion

namespace obnefen._1
{
    public class Fexpimp : Form
    {
        private static Excel.Workbook mWorkBook;
        private static Excel.Sheets mWorkSheets;
        private static Excel.Worksheet mWSheet1;
        private static Excel.Application oXL;
        private Button btexp;
        private Button btimp;
        private Label cabecalho;
        private System.ComponentModel.IContainer components = null;
        private Label label1;

        public Fexpimp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The connection opened here runs no command and is closed again, so it only checks that
        /// the database is reachable; if Open throws, the outer catch asks the user to select the
        /// .xdl file.
        /// </summary>
        private void btexp_Click(object sender, EventArgs e)
        {
            label1.Text = "Aguarde enquanto criamos o ficheiro... ";

            var con = new OleDbConnection(dados_xdb.xdb_pub);
            try
            {
                con.Open();

                if (con.State == System.Data.ConnectionState.Open)
                {
                    try
                    {
                        // Both paths are built from the process's current working directory, not
                        // from the executable's folder, so a different working directory changes
                        // where the template is looked for and where exports go.
                        string mydocpath = Directory.GetCurrentDirectory() + "\\data\\";
                        string mydocpath1 = Directory.GetCurrentDirectory() + "\\Exportações\\";
                        var dir = new DirectoryInfo(mydocpath);
                        // This exception is caught by the inner catch below, which shows its
                        // message, so no export folder or file is created.
                        if (!dir.Exists)
                            throw new DirectoryNotFoundException(
                                "Não foi possivel encontrar: " + mydocpath);

                        var dirc = new DirectoryInfo(mydocpath1);
                        // Create has no effect when the folder already exists, so repeated exports
                        // reuse the same folder.
                        dirc.Create();
                        // SetAccessRuleProtection(true, true) turns off inheritance and keeps the
                        // inherited rules as explicit ones, so the export folder ends up with the
                        // data folder's effective rules.
                        DirectorySecurity ds = dir.GetAccessControl();
                        ds.SetAccessRuleProtection(
                            true, true);
                        dirc.SetAccessControl(ds);

                        // An exact file name matches at most one file; if the template is missing,
                        // the loop body never runs, no export is made, and label1 keeps the
                        // waiting text.
                        FileInfo[] file = dir.GetFiles("tmp_ext.xls");
                        foreach (FileInfo fil in file)
                        {
                            // The name has minute resolution, so a time of 14:05 ends in
                            // "14_05m.xls", and the month abbreviation follows the current
                            // culture. A second export in the same minute makes CopyTo (overwrite
                            // false) throw, which the inner catch reports.
                            string caminho = Path.Combine(mydocpath1,
                                                          "Exportação de dia " + DateTime.Now.ToString("dd MMM HH_mm") +
                                                          "m" + ".xls");
                            // The template's access rules are read before the copy and then
                            // applied to the new file, so the copy gets the same protection as its
                            // source.
                            FileSecurity fs = fil.GetAccessControl();
                            fs.SetAccessRuleProtection(
                                true, true);
                            fil.CopyTo(caminho, false);
                            new FileInfo(caminho).SetAccessControl(fs);
                            // Each insert method catches its own errors, so a failure while
                            // writing families does not stop subfamilies or products from being
                            // attempted.
                            inserir_familias(caminho);
                            inserir_subfamilias(caminho);
                            inserir_produtos(caminho);
                            label1.Text = "Conluido! Selecione uma das Opções";
                        }
                    }

                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "ERRO!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                con.Close();
            }

            catch (Exception)
            {
                MessageBox.Show("Selecione o ficheiro .xdl", "Erro a ligar a base de dados", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads every family row and appends it to the Familias$ sheet of the given workbook. The
        /// sheet's first row must hold the column headers codigo, descrição and posição, because
        /// Jet treats that row as field names by default.
        /// </summary>
        public static void inserir_familias(string ficheiro)
        {
            var conn_acess = new OleDbConnection(dados_xdb.xdb_pub);

            try
            {
                conn_acess.Open();

                if (conn_acess.State == System.Data.ConnectionState.Open)
                {
                    string str = "select codigo,descricao,posicaofront from familias;";
                    using (var command = new OleDbCommand(str, conn_acess))
                    {
                        OleDbDataReader reader = command.ExecuteReader();

                        // With no rows, nothing is written and no confirmation message appears.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // This empty connection exists only so the catch can call Close
                                // even if building or opening the real connection fails; closing
                                // an unopened OleDbConnection does nothing.
                                var conn_excel = new OleDbConnection();
                                try
                                {
                                    var cmd = new OleDbCommand();

                                    // A new connection to the workbook is opened and closed for
                                    // every source row, so each insert is committed on its own.
                                    conn_excel = new OleDbConnection(@"provider=Microsoft.Jet.OLEDB.4.0;Data Source='" +
                                                                     ficheiro + "';" +
                                                                     "Extended Properties=Excel 8.0;");
                                    conn_excel.Open();
                                    cmd.Connection = conn_excel;
                                    cmd.CommandText =
                                        "Insert into [Familias$] (codigo,descrição,posição) values(?,?,?)";
                                    // OLE DB binds "?" placeholders by position, so the order of
                                    // AddWithValue calls must match the column list. ToString
                                    // turns every value into text, and DBNull becomes an empty
                                    // string.
                                    cmd.Parameters.AddWithValue("?", reader[0].ToString());
                                    cmd.Parameters.AddWithValue("?", reader[1].ToString());
                                    cmd.Parameters.AddWithValue("?", reader[2].ToString());
                                    cmd.ExecuteNonQuery();
                                    conn_excel.Close();
                                }
                                catch (Exception caixaerro)
                                {
                                    conn_excel.Close();
                                    // A failing row shows the full exception text, and the loop
                                    // goes on with the next row.
                                    MessageBox.Show(caixaerro.ToString());
                                }
                            }

                            MessageBox.Show("Familias Carregadas em ficheiro");
                        }
                    }
                }

                else
                {
                    MessageBox.Show("erro", "Erro a ligar a base de dados", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                conn_acess.Close();
            }

            catch (Exception)
            {
                conn_acess.Close();
                MessageBox.Show("Selecione o ficheiro .xdl", "Erro a ligar a base de dados", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same pattern as the family export, with four columns written to SubFamilias$; the target
        /// headers família and Posição carry accents that the source column names lack.
        /// </summary>
        public static void inserir_subfamilias(string ficheiro)
        {
            var conn_acess = new OleDbConnection(dados_xdb.xdb_pub);

            try
            {
                conn_acess.Open();

                if (conn_acess.State == System.Data.ConnectionState.Open)
                {
                    string str = "select codigo,descricao,familia,posicao from subfamilias;";
                    using (var command = new OleDbCommand(str, conn_acess))
                    {
                        OleDbDataReader reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var conn_excel = new OleDbConnection();
                                try
                                {
                                    var cmd = new OleDbCommand();

                                    conn_excel = new OleDbConnection(@"provider=Microsoft.Jet.OLEDB.4.0;Data Source='" +
                                                                     ficheiro + "';" +
                                                                     "Extended Properties=Excel 8.0;");
                                    conn_excel.Open();
                                    cmd.Connection = conn_excel;
                                    cmd.CommandText =
                                        "Insert into [SubFamilias$] (codigo,descricao,família,Posição) values(?,?,?,?)";
                                    cmd.Parameters.AddWithValue("?", reader[0].ToString());
                                    cmd.Parameters.AddWithValue("?", reader[1].ToString());
                                    cmd.Parameters.AddWithValue("?", reader[2].ToString());
                                    cmd.Parameters.AddWithValue("?", reader[3].ToString());
                                    cmd.ExecuteNonQuery();
                                    conn_excel.Close();
                                }
                                catch (Exception caixaerro)
                                {
                                    conn_excel.Close();
                                    MessageBox.Show(caixaerro.ToString());
                                }
                            }

                            MessageBox.Show("Sub Familias Carregadas em ficheiro");
                        }
                    }
                }

                else
                {
                    MessageBox.Show("erro", "Erro a ligar a base de dados", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                conn_acess.Close();
            }

            catch (Exception)
            {
                conn_acess.Close();
                MessageBox.Show("Selecione o ficheiro .xdl", "Erro a ligar a base de dados", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exports only products with codigo &gt; 0 and retalho = 1. The source columns isencao,
        /// ordem and balanca land in the sheet columns codigoisencao, Posição and Balanca.
        /// </summary>
        public static void inserir_produtos(string ficheiro)
        {
            var conn_acess = new OleDbConnection(dados_xdb.xdb_pub);

            try
            {
                conn_acess.Open();

                if (conn_acess.State == System.Data.ConnectionState.Open)
                {
                    string str =
                        "select codigo,descricao,familia,subfam,unidade,iva,iva2,ivacompra,referencia,codbarras,precovenda,precocompra,isencao,pvp2,ordem,balanca,pvp3,pvp4,pvp5,codigopp,cozinha from produtos where codigo>0 and retalho=1";
                    using (var command = new OleDbCommand(str, conn_acess))
                    {
                        OleDbDataReader reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var conn_excel = new OleDbConnection();
                                try
                                {
                                    var cmd = new OleDbCommand();

                                    conn_excel = new OleDbConnection(@"provider=Microsoft.Jet.OLEDB.4.0;Data Source='" +
                                                                     ficheiro + "';" +
                                                                     "Extended Properties=Excel 8.0;");
                                    conn_excel.Open();
                                    cmd.Connection = conn_excel;
                                    cmd.CommandText =
                                        "Insert into [Produtos$] (codigo,descricao,familia,subfam,unidade,iva,iva2,ivacompra,referencia,codbarras,precovenda,precocompra,codigoisencao,pvp2,Posição,Balanca,pvp3,pvp4,pvp5,codigopp,cozinha) values(" +
                                        "?,?,?,?,?,?,?,?,?,?," +
                                        "?,?,?,?,?,?,?,?,?,?," +
                                        "?)";
                                    // 21 is the number of selected columns and also the number of
                                    // placeholders (10 + 10 + 1). Adding a column means changing
                                    // the SELECT, the INSERT column list, the placeholders and
                                    // this count together.
                                    for (int i = 0; i < 21; i++)
                                        cmd.Parameters.AddWithValue("?", reader[i].ToString());
                                    cmd.ExecuteNonQuery();
                                    conn_excel.Close();
                                }
                                catch (Exception caixaerro)
                                {
                                    conn_excel.Close();
                                    MessageBox.Show(caixaerro.ToString());
                                }
                            }

                            MessageBox.Show("Produtos Carregados em ficheiro");
                        }
                    }
                }

                else
                {
                    MessageBox.Show("erro", "Erro a ligar a base de dados", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                conn_acess.Close();
            }

            catch (Exception)
            {
                conn_acess.Close();
                MessageBox.Show("Selecione o ficheiro .xdl", "Erro a ligar a base de dados", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// ShowDialog blocks this window until the import window closes.
        /// </summary>
        private void btimp_Click(object sender, EventArgs e)
        {
            var f = new Fimportarexcel();
            f.ShowDialog();
        }

        /// <summary>
        /// Disposes the designer's component container only for an explicit dispose, then lets the
        /// base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region

        /// <summary>
        /// Builds the layout. The export and import buttons sit one above the other, and label1 at
        /// the bottom serves as the status line that the export handler rewrites.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (Fexpimp));
            btexp = new Button();
            btimp = new Button();
            cabecalho = new Label();
            label1 = new Label();
            SuspendLayout();
            // 
            // btexp
            // 
            btexp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular,
                                                 System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            btexp.Location = new System.Drawing.Point(12, 99);
            btexp.Name = "btexp";
            btexp.Size = new System.Drawing.Size(434, 76);
            btexp.TabIndex = 0;
            btexp.Text = "Exportar Tabelas para Excel";
            btexp.UseVisualStyleBackColor = true;
            btexp.Click += btexp_Click;
            // 
            // btimp
            // 
            btimp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular,
                                                 System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            btimp.Location = new System.Drawing.Point(12, 202);
            btimp.Name = "btimp";
            btimp.Size = new System.Drawing.Size(434, 76);
            btimp.TabIndex = 1;
            btimp.Text = "Importar Alterações";
            btimp.UseVisualStyleBackColor = true;
            btimp.Click += btimp_Click;
            // 
            // cabecalho
            // 
            cabecalho.AutoSize = true;
            cabecalho.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular,
                                                     System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            cabecalho.Location = new System.Drawing.Point(12, 28);
            cabecalho.Name = "cabecalho";
            cabecalho.Size = new System.Drawing.Size(372, 24);
            cabecalho.TabIndex = 2;
            cabecalho.Text = "Exportações / Alterações Tabelas Produtos";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular,
                                                 System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label1.Location = new System.Drawing.Point(24, 314);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(407, 27);
            label1.TabIndex = 3;
            label1.Text = "Por favor selecione uma das opçoes.";
            // 
            // Fexpimp
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(458, 413);
            Controls.Add(label1);
            Controls.Add(cabecalho);
            Controls.Add(btimp);
            Controls.Add(btexp);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            Name = "Fexpimp";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Exportações/Importações";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
