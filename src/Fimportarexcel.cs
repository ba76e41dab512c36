/*
 * Lets the user pick an .xls workbook and writes its Familias, SubFamilias and Produtos sheets
 * back into the matching tables, one sheet after another. For each sheet, importar_folha opens the
 * database from dados_xdb.xdb_pub and then the workbook through Jet OLE DB. It runs one
 * parameterized UPDATE per sheet row, keyed on the first column, codigo, so existing rows change
 * but none are added. Errors go to message boxes rather than to the caller.
 */
#region

using System;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

#endregion

namespace obnefen._1
{
    /// <summary>
    /// Import dialog: brings the changes made in an exported workbook back into the product tables.
    /// </summary>
    public class Fimportarexcel : Form
    {
        private Button btabrir;
        private Label cabecalho;
        private System.ComponentModel.IContainer components = null;
        private Label label1;

        public Fimportarexcel()
        {
            InitializeComponent();
        }

        private void btabrir_Click(object sender, EventArgs e)
        {
            var abrir = new OpenFileDialog();
            abrir.Filter = "Excel 97-2003 (*.xls)|*.xls";
            // Relative to the process working directory, not to the executable's folder.
            abrir.InitialDirectory = Directory.GetCurrentDirectory() + "\\Exportações\\";
            if (abrir.ShowDialog() != DialogResult.OK)
                return;

            label1.Text = "Aguarde enquanto importamos o ficheiro... ";
            // The sheets' column names are those that the export writes, each in the same place as the
            // database column that it updates; codigo comes first and picks the row.
            importar_folha(abrir.FileName, "Familias", "codigo,descrição,posição",
                           "familias", "codigo,descricao,posicaofront", "Familias Importadas");
            importar_folha(abrir.FileName, "SubFamilias", "codigo,descricao,família,Posição",
                           "subfamilias", "codigo,descricao,familia,posicao", "Sub Familias Importadas");
            importar_folha(abrir.FileName, "Produtos",
                           "codigo,descricao,familia,subfam,unidade,iva,iva2,ivacompra,referencia,codbarras,precovenda,precocompra,codigoisencao,pvp2,Posição,Balanca,pvp3,pvp4,pvp5,codigopp,cozinha",
                           "produtos",
                           "codigo,descricao,familia,subfam,unidade,iva,iva2,ivacompra,referencia,codbarras,precovenda,precocompra,isencao,pvp2,ordem,balanca,pvp3,pvp4,pvp5,codigopp,cozinha",
                           "Produtos Importados");
            // importar_folha shows its own errors in message boxes instead of throwing, so this
            // text appears once all three sheets have been tried.
            label1.Text = "Concluido! Selecione outro ficheiro";
        }

        /// <summary>
        /// Updates, for every row of the sheet folha of the workbook at ficheiro, the row of tabela with
        /// the same codigo: each of campos takes the value of the column of colunas in its place.
        /// </summary>
        public static void importar_folha(string ficheiro, string folha, string colunas, string tabela,
                                          string campos, string mensagem)
        {
            var conn_acess = new OleDbConnection(dados_xdb.xdb_pub);

            try
            {
                conn_acess.Open();

                // Jet with Excel 8.0 reads the 97-2003 .xls format; the quoted path keeps
                // characters such as ';' inside the Data Source value.
                var conn_excel = new OleDbConnection(@"provider=Microsoft.Jet.OLEDB.4.0;Data Source='" +
                                                     ficheiro + "';" +
                                                     "Extended Properties=Excel 8.0;");
                conn_excel.Open();
                // Jet names a worksheet as the table Name$ and by default reads its first row as
                // column names; the reader's ordinals follow the order of colunas.
                var command = new OleDbCommand("select " + colunas + " from [" + folha + "$]", conn_excel);
                OleDbDataReader reader = command.ExecuteReader();

                string[] campo = campos.Split(',');
                // Example: campos "codigo,descricao,posicaofront" gives "update familias set
                // descricao=?,posicaofront=? where codigo=?"; Join skips the first name, which is
                // kept for the where clause.
                string sql = "update " + tabela + " set " + string.Join("=?,", campo, 1, campo.Length - 1) +
                             "=? where codigo=?";
                while (reader.Read())
                {
                    try
                    {
                        var cmd = new OleDbCommand(sql, conn_acess);
                        // OLE DB binds ? parameters by position, not by name, so columns 1..n-1
                        // fill the set list in order and column 0, added last, fills codigo=?.
                        for (int i = 1; i < campo.Length; i++)
                            cmd.Parameters.AddWithValue("?", reader[i]);
                        cmd.Parameters.AddWithValue("?", reader[0]);
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception caixaerro)
                    {
                        // A failing row is reported and skipped, and the loop goes on, so each bad
                        // row shows its own box.
                        MessageBox.Show(caixaerro.ToString());
                    }
                }

                conn_excel.Close();
                MessageBox.Show(mensagem);
                conn_acess.Close();
            }

            catch (Exception)
            {
                // Also reached when the sheet or one of the listed columns is missing from the
                // workbook; the text shown does not vary with the cause.
                conn_acess.Close();
                MessageBox.Show("Selecione o ficheiro .xdl", "Erro a ligar a base de dados", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region

        private void InitializeComponent()
        {
            btabrir = new Button();
            cabecalho = new Label();
            label1 = new Label();
            SuspendLayout();
            // 
            // btabrir
            // 
            btabrir.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular,
                                                   System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            btabrir.Location = new System.Drawing.Point(12, 99);
            btabrir.Name = "btabrir";
            btabrir.Size = new System.Drawing.Size(434, 76);
            btabrir.TabIndex = 0;
            btabrir.Text = "Abrir Ficheiro Excel";
            btabrir.UseVisualStyleBackColor = true;
            btabrir.Click += btabrir_Click;
            // 
            // cabecalho
            // 
            cabecalho.AutoSize = true;
            cabecalho.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular,
                                                     System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            cabecalho.Location = new System.Drawing.Point(12, 28);
            cabecalho.Name = "cabecalho";
            cabecalho.Size = new System.Drawing.Size(372, 24);
            cabecalho.TabIndex = 1;
            cabecalho.Text = "Importar Alterações Tabelas Produtos";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular,
                                                 System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label1.Location = new System.Drawing.Point(24, 210);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(407, 27);
            label1.TabIndex = 2;
            label1.Text = "Por favor selecione o ficheiro.";
            // 
            // Fimportarexcel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(458, 300);
            Controls.Add(label1);
            Controls.Add(cabecalho);
            Controls.Add(btabrir);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            Name = "Fimportarexcel";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Importar Alterações";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
