-- Stand-in of the back-office server: optional minimal data so the app's company/wallet/product imports find something.
-- The app needs at least: one filiais row (+ a conf_gerais row for the same Filial, for the
-- monthly interest the API path reads; without it the interest is 0), carteiras rows whose Sigla is one of
-- VIS/PIX/CRD/CDB/CHQ/PRZ/CRP/VAL, products whose CodGrupo exists in gruposprodutos
-- (INNER JOIN) and, for units/barcodes, in paraapp.
INSERT INTO filiais (Filial, RazaoSocial, NomeFantasia, CEP, Endereco, Numero, Bairro, Cidade, UF, CNPJ, Telefones, CodCidade)
  VALUES (1, 'EMPRESA TESTE LTDA', 'EMPRESA TESTE', 1001000, 'RUA A', '1', 'CENTRO', 'SAO PAULO', 'SP', '11222333000181', '1133334444', 3550308);
INSERT INTO conf_gerais (Filial, JurosMensais) VALUES (0, 0), (1, 2.0);
INSERT INTO carteiras (Carteira, Descricao, Sigla) VALUES (1, 'DINHEIRO', 'VIS'), (2, 'PIX', 'PIX'), (3, 'A PRAZO', 'PRZ');
INSERT INTO fp (Id, Venctos) VALUES (1, '30/60/90');
INSERT INTO gruposprodutos (CodGrupo, Descricao) VALUES (1, 'GERAL');
INSERT INTO paraapp (Grupo) VALUES (1);
