/*
 * Integration tests that drive the Fexpimp window and Fimportarexcel.importar_folha against the
 * live database named by dados_xdb.xdb_pub, then check the .xls files written and the table
 * contents. xUnit builds a new instance for each test, so the constructor reseeds familias,
 * subfamilias and produtos every time. Caixas captures and closes each message box an action
 * shows, which lets the modal calls return. Tests change the process working directory and the
 * static xdb_pub, and tests of one xUnit class run one after another, so these changes do not
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MySqlConnector;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using obnefen._1;
using Xunit;

public class FexpimpTests
{
    /// <summary>
    /// The Produtos header row in sheet order, the same list that btabrir_Click passes as colunas.
    /// </summary>
    private const string Cabecalhos = "codigo,descricao,familia,subfam,unidade,iva,iva2,ivacompra,referencia,codbarras,precovenda,precocompra,codigoisencao,pvp2,Posição,Balanca,pvp3,pvp4,pvp5,codigopp,cozinha";

    public FexpimpTests()
    {
        Base("delete from familias", "delete from subfamilias", "delete from produtos",
             "insert into familias values (1,'Bebidas',1),(2,'Comidas',2)",
             "insert into subfamilias values (1,'Sumos',1,3)",
             "insert into produtos (codigo,descricao,familia,subfam,precovenda,ordem,retalho) values " +
             "(1,'Agua',1,1,1.50,4,1),(2,'Pao',2,1,0.30,5,0),(0,'Nada',1,1,0,6,1)");
    }

    [Fact]
    public void Janela_tem_icone_e_botoes()
    {
        var janela = new Fexpimp();
        // Compared by reference with the icon of a new plain Form, so a window left with that
        // default icon does not pass.
        Assert.NotSame(new Form().Icon, janela.Icon);
        Assert.Equal(new[] { "Exportar Tabelas para Excel", "Importar Alterações" },
                     janela.Controls.OfType<Button>().Select(b => b.Text).OrderBy(t => t));
    }

    [Fact]
    public void Exportar_escreve_as_tres_folhas()
    {
        string pasta = Pasta(true);
        List<string> caixas = Exportar(pasta, out string etiqueta);

        Assert.Equal(new[] { "|Familias Carregadas em ficheiro", "|Sub Familias Carregadas em ficheiro",
                             "|Produtos Carregados em ficheiro" }, caixas);
        Assert.Equal("Conluido! Selecione uma das Opções", etiqueta);
        // Single() also asserts that the export wrote exactly one file under Exportações.
        IWorkbook livro = Livro(Directory.GetFiles(Path.Combine(pasta, "Exportações")).Single());
        Assert.Equal(new[] { "codigo=1;descrição=Bebidas;posição=1", "codigo=2;descrição=Comidas;posição=2" },
                     Linhas(livro, "Familias"));
        Assert.Equal(new[] { "codigo=1;descricao=Sumos;família=1;Posição=3" }, Linhas(livro, "SubFamilias"));
        // 1.50m is formatted with the current culture, as the cell text is; Pao and Nada, seeded
        // in the constructor, are expected to be absent.
        Assert.Equal(new[] { "codigo=1;descricao=Agua;familia=1;subfam=1;precovenda=" + 1.50m + ";Posição=4" },
                     Linhas(livro, "Produtos"));
    }

    [Fact]
    public void Importar_altera_so_as_linhas_mudadas()
    {
        string ficheiro = Path.Combine(Pasta(false), "alterado.xls");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tmp_ext.xls"), ficheiro);
        // Runs inside Caixas so that any boxes these calls show are closed; their texts are not
        // checked.
        Caixas(() =>
        {
            Fexpimp.inserir_familias(ficheiro);
            Fexpimp.inserir_produtos(ficheiro);
        });
        IWorkbook livro = Livro(ficheiro);
        // Row 2 is the second row under the header, codigo 2, and cell 2 is posição, hence
        // "2|Comidas|7" below.
        livro.GetSheet("Familias").GetRow(2).GetCell(2).SetCellValue("7");
        livro.GetSheet("Produtos").GetRow(1).GetCell(1).SetCellValue("Agua das Pedras");
        // Cell 10 of the first Produtos row is precovenda, the eleventh name in Cabecalhos.
        livro.GetSheet("Produtos").GetRow(1).GetCell(10).SetCellValue(2.75);
        using (var f = File.Create(ficheiro))
            livro.Write(f);

        List<string> caixas = Caixas(() =>
        {
            Fimportarexcel.importar_folha(ficheiro, "Familias", "codigo,descrição,posição",
                                          "familias", "codigo,descricao,posicaofront", "Familias Importadas");
            // The three Replace calls turn the sheet headers into the produtos column names
            // isencao, ordem and balanca.
            Fimportarexcel.importar_folha(ficheiro, "Produtos", Cabecalhos, "produtos",
                                          Cabecalhos.Replace("codigoisencao", "isencao")
                                                    .Replace("Posição", "ordem").Replace("Balanca", "balanca"),
                                          "Produtos Importados");
        });

        // Only the two success boxes appear, so no row update raised an error box.
        Assert.Equal(new[] { "|Familias Importadas", "|Produtos Importados" }, caixas);
        Assert.Equal(new[] { "1|Bebidas|1", "2|Comidas|7" },
                     Consulta("select codigo,descricao,posicaofront from familias order by codigo"));
        // Codigo 0 and 2 keep their seeded values; only Agua changes.
        Assert.Equal(new[] { "0|Nada|0.00|6", "1|Agua das Pedras|2.75|4", "2|Pao|0.30|5" },
                     Consulta("select codigo,descricao,precovenda,ordem from produtos order by codigo"));
    }

    [Fact]
    public void Exportar_sem_pasta_data_ou_sem_base_de_dados_nao_escreve()
    {
        string pasta = Pasta(false);
        Assert.Equal("ERRO!", Exportar(pasta, out _).Single().Split('|')[0]);
        Assert.False(Directory.Exists(Path.Combine(pasta, "Exportações")));

        pasta = Pasta(true);
        string ligacao = dados_xdb.xdb_pub;
        // Relies on xdb_pub containing Server=localhost; the inserted Port=1 makes the connection
        // fail.
        dados_xdb.xdb_pub = ligacao.Replace("Server=localhost", "Server=localhost;Port=1");
        try
        {
            Assert.Equal(new[] { "Erro a ligar a base de dados|Selecione o ficheiro .xdl" }, Exportar(pasta, out _));
        }
        finally
        {
            // Restored in finally because xdb_pub is static and the other tests read it.
            dados_xdb.xdb_pub = ligacao;
        }
        Assert.False(Directory.Exists(Path.Combine(pasta, "Exportações")));
    }

    /// <summary>A new working directory holding, with dados, a copy of data/.</summary>
    private static string Pasta(bool dados)
    {
        string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(pasta);
        if (dados)
        {
            Directory.CreateDirectory(Path.Combine(pasta, "data"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tmp_ext.xls"),
                      Path.Combine(pasta, "data", "tmp_ext.xls"));
        }
        return pasta;
    }

    /// <summary>Clicks the export button of a shown window working in pasta; returns its boxes and label.</summary>
    private static List<string> Exportar(string pasta, out string etiqueta)
    {
        Directory.SetCurrentDirectory(pasta);
        using (var janela = new Fexpimp())
        {
            // In WinForms, PerformClick raises Click only when the button can be selected, which
            // requires the window to be visible.
            janela.Show();
            List<string> caixas = Caixas(((Button) janela.Controls["btexp"]).PerformClick);
            etiqueta = janela.Controls["label1"].Text;
            return caixas;
        }
    }

    /// <summary>Runs acao, closing every message box that it shows; returns each as "caption|text".</summary>
    private static List<string> Caixas(Action acao)
    {
        var caixas = new List<string>();
        // A WinForms timer ticks from the message loop that a shown message box runs, so it can
        // close the box while acao is still blocked in Show.
        var relogio = new Timer { Interval = 50 };
        relogio.Tick += (s, e) =>
        {
            // ToList copies the matching forms first, since closing one changes OpenForms.
            foreach (Form caixa in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                // The text is read from the private msgbox_text field of forms whose type is named
                // MessageBoxForm; a box shown with no caption gives "|text", as in "|Familias
                // Importadas".
                caixas.Add(caixa.Text + "|" + caixa.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caixa));
                caixa.Close();
            }
        };
        relogio.Start();
        acao();
        relogio.Dispose();
        return caixas;
    }

    private static IWorkbook Livro(string ficheiro)
    {
        using (var f = File.OpenRead(ficheiro))
            return new HSSFWorkbook(f);
    }

    /// <summary>The rows under the header of a sheet, each as its non-empty cells "header=value".</summary>
    private static IEnumerable<string> Linhas(IWorkbook livro, string folha)
    {
        ISheet s = livro.GetSheet(folha);
        // Covers rows 1 to LastRowNum, for example rows 1 and 2 when LastRowNum is 2; empty cells
        // are dropped, and each kept cell is named by the header cell above it.
        return Enumerable.Range(1, s.LastRowNum).Select(r => string.Join(";",
            s.GetRow(r).Cells.Where(c => c.ToString() != "")
             .Select(c => s.GetRow(0).GetCell(c.ColumnIndex) + "=" + c)));
    }

    private static void Base(params string[] comandos)
    {
        using (var ligacao = new MySqlConnection(dados_xdb.xdb_pub))
        {
            ligacao.Open();
            foreach (string comando in comandos)
                new MySqlCommand(comando, ligacao).ExecuteNonQuery();
        }
    }

    private static IEnumerable<string> Consulta(string consulta)
    {
        var linhas = new List<string>();
        using (var ligacao = new MySqlConnection(dados_xdb.xdb_pub))
        {
            ligacao.Open();
            using (MySqlDataReader leitor = new MySqlCommand(consulta, ligacao).ExecuteReader())
                while (leitor.Read())
                    linhas.Add(string.Join("|", Enumerable.Range(0, leitor.FieldCount).Select(leitor.GetValue)));
        }
        return linhas;
    }
}
